/*
 * Handles the life of a till ticket in caisseViewModel. SaveTicket finishes the current ticket and
 * then either reuses the last blank ticket of the current cash journal and till or inserts a new
 * one. Print settles a ticket before printing: a return ticket with a negative net becomes either
 * a credit note (Genereravoire) or a cash-out expense (Genererdepense), and Print then calls
 * SaveTicket to open the next ticket. ExecuteSavedetcticket adds or updates one ticket line from
 * the view model's pending line values. State is shared through CurrentCtickt, Selectedclient,
 * SelectedVendeur, SelectedProduct and the long-lived mycontext, while most writes open their own
 * departmentContext with an explicit transaction and then reload the grid through remplir_grid and
 * myrefresh.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using System.Linq;
using Galvalia.Model;
using System.Collections.Concurrent;
using Galvalia.Common;
using DevExpress.Xpf.Grid;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Media;
using Microsoft.EntityFrameworkCore;
using Galvalia.Views.Caisse;


namespace Galvalia.ViewModels
{
    public partial class caisseViewModel : ViewModelBase
    {
        /// <summary>
        /// modesave 0, the default used by Print, turns on the blocked-credit check below. modesave
        /// 1 reuses the last ticket only if it holds no quantity. Any early return leaves
        /// CurrentCtickt as it was.
        /// </summary>
        public void SaveTicket(int modesave = 0)
        {
            try
            {
                App.ClearMemoire();
                if (CurrentCtickt != null)
                {
                    // Several checks in this method round amounts to three decimals and treat
                    // anything at or below 0.009 as zero. Here, a ticket that still has both a
                    // netapayer and an acompte needs right "010" to go on.
                    if (decimal.Round(CurrentCtickt.netapayer, 3) > (decimal)0.009 && decimal.Round(CurrentCtickt.acompte, 3) > (decimal)0.009)
                    {
                        if (!mydbinit.verifdroitcaisse("010"))
                        {
                            return;
                        }
                    }
                }
                cticket myticket = null;

                // clienttemp is the default client for new tickets: mydbinit.myclient, or else the
                // first client flagged isventecomptoir. The later checks compare ticket clients
                // against it.
                var clienttemp = mydbinit.myclient;
                if (clienttemp == null)
                {
                    clienttemp = mycontext.clients.AsNoTracking().Where(x => x.isventecomptoir == true).FirstOrDefault();
                }

                // This is the most recent ticket (highest cticketid) of the current journal and
                // till. It is read untracked, so it can later be attached to a fresh
                // departmentContext.
                cticket currticket = mycontext.ctickets.AsNoTracking().Where(x => x.journalcaisseid == CurrentJournalCaisse.journalcaisseid && x.caisseid == mydbinit.mycaisse.caisseid).AsNoTracking().OrderByDescending(x => x.cticketid).FirstOrDefault();



                // The last ticket is reused only when it is not on hold, not transferred, has an
                // acompte at or below 0.009, and is either empty or belongs to clienttemp. For
                // example, an empty ticket of any client is reused, but one with totalqte 3 for
                // another client is not.
                if ((currticket != null))
                {
                    if (currticket.enattente == false && currticket.transfere == false)
                    {
                        if (currticket.acompte <= (decimal)0.009)
                        {
                            if ((currticket.totalqte <= 0) || (currticket.clientid == clienttemp.clientid))
                            {
                                myticket = currticket;
                            }
                        }
                    }
                }


                // In modesave 1 a reusable ticket that already holds quantity is dropped, so a new
                // blank ticket is created instead.
                if (modesave == 1)
                {
                    if ((myticket != null) && (myticket.totalqte > 0))
                    {
                        myticket = null;
                    }
                }


                if ((CurrentCtickt != null))
                {
                    // This covers a ticket still on the default client that carries both a net to
                    // pay and an acompte. Answering No to the prompt lets saving go on unchanged.
                    // Answering Yes opens the client search with this view model as its
                    // DataContext.
                    if (CurrentCtickt.clientid == clienttemp.clientid)
                    {
                        if ((decimal.Round(CurrentCtickt.netapayer, 3) > (decimal)0.009) && (decimal.Round(CurrentCtickt.acompte, 3) > (decimal)0.009))
                        {

                            if (DXMessageBox.Show("Acompte impossible pour passager", "Veuillez choisir  un client ", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                            {
                                var fenetreclient = new Galvalia.Views.Caisse.SearshClientView();

                                fenetreclient.DataContext = this;
                                // ShowDialog returns bool?. A null or false result leaves
                                // sansclient false, so the method returns at the check below.
                                var r = fenetreclient.ShowDialog();
                                bool sansclient = false;

                                if ((r != null))
                                {
                                    if ((bool)r)
                                    {
                                        if (Selectedclient != null)
                                        {
                                            myrefreshClient(Selectedclient);
                                            RaisePropertyChanged("Selectedclient");
                                            // The chosen client is written onto the ticket before
                                            // printing, so the printed ticket and the nested save
                                            // both see it.
                                            CurrentCtickt.clientid = Selectedclient.clientid;
                                            RaisePropertyChanged("CurrentCtickt");

                                            if (DXMessageBox.Show("Confirmez l'impression", "Voulez vous imprimer ce ticket ?", System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                                            {
                                                mycalcul.PrintMyTicketCaisse(CurrentCtickt, true, false, 2);
                                            }

                                            mydbinit.open_cash();
                                            // The nested call runs with the ticket now on the
                                            // chosen client, so it does not enter this branch
                                            // again unless that client is clienttemp. Control then
                                            // returns at the check below.
                                            SaveTicket(modesave);
                                        }
                                        else
                                        {
                                            // Only a confirmed dialog with no client selected lets
                                            // the outer save continue.
                                            sansclient = true;
                                        }

                                    }
                                }

                                if (!sansclient)
                                {
                                    return;
                                }
                            }

                        }
                    }
                }



                // The credit check runs only in modesave 0, for a ticket not on hold, whose client
                // (Selectedclient, or else loaded by clientid) has bloquercredit set.
                if (modesave == 0)
                {
                    if (CurrentCtickt != null)
                    {
                        if(!CurrentCtickt.enattente)
                        {
                            var clientcredit = Selectedclient ?? mycontext.clients.AsNoTracking().Where(x => x.clientid == CurrentCtickt.clientid).FirstOrDefault();
                            if (clientcredit != null && clientcredit.bloquercredit)
                            {
                                // Saving is refused when any of these holds: a positive net and
                                // acompte on the default client; a positive net with zero acompte;
                                // or a non-zero net on a return ticket. For example, a net of
                                // 15.000 with an acompte of 0 for such a client shows the message
                                // and returns.
                                if ((decimal.Round(CurrentCtickt.netapayer, 3) > 0 && decimal.Round(CurrentCtickt.acompte, 3) > 0 && CurrentCtickt.clientid == clienttemp.clientid) || (decimal.Round(CurrentCtickt.netapayer, 3) > 0 && decimal.Round(CurrentCtickt.acompte, 3) == 0 && clientcredit.bloquercredit) || (decimal.Round(CurrentCtickt.netapayer, 3) != 0 && CurrentCtickt.retour))
                                {
                                    DXMessageBox.Show(Galvalia.Localization.ViewResources.Confirmation_Caption, "Vérifier le paiement de ce ticket", MessageBoxButton.OK, MessageBoxImage.Error);

                                    return;
                                }

                            }
                        }                    
                    }
                }

                bool isretoure = false;
                if (myticket != null)
                {
                    // A reused ticket that already has a return line must not be reused as a blank
                    // sale ticket.
                    if ((mycontext.detctickets.Where(x => x.cticketid == myticket.cticketid && x.retour == true).FirstOrDefault() != null))
                    {
                        isretoure = true;
                    }
                }


                // A new ticket is inserted when there is no reusable ticket, or when the candidate
                // has return lines or is itself a return.
                if (myticket==null || isretoure || myticket.retour)
                {
                    // The number and the insert go through the same context and transaction, so
                    // the new row and its number are committed together.
                    using var context = new departmentContext();
                    try
                    {
                        context.Database.BeginTransaction();
                        // A new ticket starts on the default client. The Admin login sells as the
                        // selected cashier, and any other login sells as its own vendor.
                        Selectedclient = clienttemp;

                        if (mydbinit.CurrentUser.login == "Admin")
                        {
                            SelectedVendeur = SelectedCaissier;
                        }
                        else
                        {
                            SelectedVendeur = mydbinit.myvendeur;
                        }
                        RaisePropertyChanged("Selectedclient");
                        RaisePropertyChanged("SelectedVendeur");
                        IsRetour = false;
                        RaisePropertyChanged("IsRetour");
                        // The number comes from cticket.Getnumber over this context's tickets for
                        // the current year.
                        MyNumTicket = cticket.Getnumber(context.ctickets.AsNoTracking(), System.DateTime.Now.Year);
                        myticket = new cticket();
                        myticket.cticketnumero = MyNumTicket;

                        // clientid is set only when a default client was found.
                        if (Selectedclient != null)
                            myticket.clientid = Selectedclient.clientid;
                        myticket.etatblid = 1;
                        myticket.enattente = false;
                        myticket.siteid = mydbinit.mysite.siteid;
                        myticket.journalcaisseid = CurrentJournalCaisse.journalcaisseid;
                        myticket.transfere = false;
                        myticket.totalbrutht = 0;
                        myticket.remise = 0;
                        myticket.vremise = 0;
                        myticket.totalbrutht = 0;
                        myticket.totalnetht = 0;
                        myticket.totalqte = 0;
                        myticket.totalttc = 0;
                        myticket.totaltva = 0;
                        myticket.modepieceid = 1;
                        myticket.userid = mydbinit.CurrentUser.userid;
                        myticket.employeeid = mydbinit.CurrentUser.employeeid;
                        myticket.caissierid = SelectedCaissier.employeeid;
                        myticket.caisseid = mydbinit.mycaisse.caisseid;
                        // The ticket is marked vierge and every total is zeroed, so it counts as
                        // blank until lines are added.
                        myticket.vierge = true;
                        context.ctickets.Add(myticket);
                        context.SaveChanges();
                        context.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                       // On failure the insert is rolled back, the message is shown, and the
                       // method returns before CurrentCtickt changes.
                       context.Database.RollbackTransaction();
                       DXMessageBox.Show(ex.Message);
                       return;

                    }
                }
                else
                {
                    // A reused ticket is refreshed only when is_load is false and its date is in
                    // the past. The update moves it to the current journal, till, user and time.
                    if (!is_load)
                    {
                        if (myticket.cticketdate < DateTime.Now)
                        {
                            // The client info is loaded first, so the updated ticket carries its
                            // client navigation.
                            var currclient = Galvalia.Model.client.GetclientInfo(mycontext.clients).Where(x => x.clientid == myticket.clientid).FirstOrDefault();
                            using var context = new departmentContext();
                            try
                            {
                                context.Database.BeginTransaction();



                                if (mydbinit.mycaissier != null)
                                {
                                    myticket.employeeid = mydbinit.CurrentUser.employeeid;
                                }
                                else
                                {
                                    myticket.employeeid = myticket.employeeid;
                                }

                                myticket.clientid = myticket.clientid;
                                myticket.client = currclient;
                                myticket.journalcaisseid = CurrentJournalCaisse.journalcaisseid;
                                myticket.caisseid = mydbinit.mycaisse.caisseid;
                                myticket.userid = mydbinit.CurrentUser.userid;
                                myticket.journalcaisse = CurrentJournalCaisse;
                                // mycaissier is read here only when set; otherwise the ticket
                                // keeps its cashier.
                                if (mydbinit.mycaissier != null)
                                    myticket.caissierid = mydbinit.mycaissier.employeeid;
                                myticket.cticketdate = System.DateTime.Now;


                                // The untracked ticket is attached to a fresh context and marked
                                // Modified, so every column is written, not only the changed ones.
                                context.ctickets.Attach(myticket);
                                context.Entry(myticket).State = Microsoft.EntityFrameworkCore.EntityState.Modified;

                                context.SaveChanges();
                                context.Database.CommitTransaction();

                            }
                            catch (Exception ex)
                            {
                                // A failed update is rolled back without a message, and the method
                                // still makes myticket the current ticket below.
                                context.Database.RollbackTransaction();
                            }
                        }
                    }

                }

                // Both paths end here. The chosen ticket becomes current, and the client and
                // vendor shown are reloaded from mycontext by id.
                CurrentCtickt = myticket;
                RaisePropertyChanged("CurrentCtickt");

                Selectedclient = mycontext.clients.Where(x => x.clientid == CurrentCtickt.clientid).FirstOrDefault();
                RaisePropertyChanged("Selectedclient");

                // The Admin login is shown as the employee named "Admin". Any other login is shown
                // as the ticket's employee.
                if (mydbinit.CurrentUser.login == "Admin")
                {
                    SelectedVendeur = mycontext.employees.Where(x => x.name == "Admin").FirstOrDefault();
                }
                else
                {
                    SelectedVendeur = mycontext.employees.Where(x => x.employeeid == CurrentCtickt.employeeid).FirstOrDefault();
                }

                RaisePropertyChanged("SelectedVendeur");


                MyNumTicket = myticket.cticketnumero;
                // The line grid is reloaded for the new current ticket, and the pending discounts,
                // current item and selected product are cleared, so nothing from the previous
                // ticket carries over.
                remplir_grid();
                (this.itemsremise).Clear();
                MyCurrentItem = null;
                RaisePropertyChanged("MyCurrentItem");
                SelectedProduct = null;
                RaisePropertyChanged("SelectedProduct");
                myrefresh();


                // With right "023", users other than Admin whose userdroitid is not 1 must pick a
                // vendor again. ExecuteSavedetcticket refuses lines while SelectedVendeur is null.
                if (mydbinit.verifdroitcaisse("023"))
                {
                    if (mydbinit.CurrentUser.login != "Admin")
                    {
                        if (mydbinit.CurrentUser.userdroitid != 1)
                        {
                            SelectedVendeur = null;
                        }
                    }

                }

                // Right "024" works the same way for the client, which ExecuteSavedetcticket also
                // requires.
                if (mydbinit.verifdroitcaisse("024"))
                {
                    if (mydbinit.CurrentUser.login != "Admin")
                    {

                        if (mydbinit.CurrentUser.userdroitid != 1)
                        {
                            Selectedclient = null;
                        }

                    }
                }

                // The first row is selected only if the reloaded grid has rows.
                if (griddet != null)
                {
                    if (griddet.Items.Count > 0)
                    {
                        griddet.SelectedIndex = 0;
                    }
                }
               

            }
            catch (Exception ex)
            {
                // Any exception not handled above, including one from the nested SaveTicket call,
                // ends up here as a message box.
                MessageBox.Show(ex.Message);
            }
        }
   

        /// <summary>
        /// The client id comes from a client picker. Id 0 means no choice and is ignored.
        /// </summary>
        public void ReceptClient(Int64 obj)
        {
            try
            {
                if (obj == 0)
                    return;
                var currclient = Galvalia.Model.client.GetclientInfo(mycontext.clients.AsNoTracking().Where(x => x.clientid == obj)).FirstOrDefault();
                // A positive plafonremise is checked against every line of the ticket. For
                // example, with a ceiling of 10 and one line at remise 12, the ceiling is shown
                // and the current client is kept.
                if (currclient.plafonremise > 0)
                {
                    var t = LookUpdetctickets.Where(x => x.remise > currclient.plafonremise).FirstOrDefault();
                    if (t != null)
                    {
                        DXMessageBox.Show("Plafon Remise = " + currclient.plafonremise.ToString("0.###"));
                        return;
                    }

                }
                // Only a client that passes the ceiling check is applied and refreshed. Exceptions
                // are silently ignored.
                Selectedclient = currclient;
                myrefreshClient(Selectedclient);

            }
            catch (Exception ex)
            {

            }
        }



        /// <summary>
        /// Turns a return ticket's amount into a credit note of one line for the product named "bon
        /// d'achat", with no tax. For example, a net of -12.3456 gives a credit note of 12.346.
        /// Returns whether the credit note was written.
        /// </summary>
        public bool Genereravoire()
        {
            try
            {

                // The credit-note number is taken from mycontext for the current year, before the
                // transaction on the separate context starts.
                Int64 Maxid = cavoir.Getnumber(mycontext.cavoirs, DateTime.Now.Year);
                var m = Math.Abs(CurrentCtickt.netapayer);


                // The absolute value is rounded to three decimals, so the same amount m feeds the
                // header and the line.
                m = decimal.Round(m, 3);
                using var context = new departmentContext();

                {
                    try
                    {
                        context.Database.BeginTransaction();
                        cavoir c = new cavoir { cavoirnumero = Maxid, cavoirdate = System.DateTime.Now, datecreation = DateTime.Now, clientid = CurrentCtickt.clientid, etatfactureid = 1, modepieceid = CurrentCtickt.modepieceid, siteid = CurrentCtickt.siteid, totalbrutht = m, totalnetht = m, remise = 0, totalqte = 1, vremise = 0, totalttc = m, totaltva = 0, netapayer = m, droittimbre = 0, cticketid = CurrentCtickt.cticketid };
                        context.cavoirs.Add(c);
                        // The header is saved first so its row exists. It is then read back by
                        // number to get its cavoirid for the line.
                        context.SaveChanges();

                        // The product is matched by lowercased label through mycontext. If no
                        // product matches, the use of produit below throws, which rolls back the
                        // credit note and returns false.
                        var produit = mycontext.produits.Where(x => x.produitlibelle.ToLower() == "bon d'achat").FirstOrDefault();

                        cavoir cc = cavoir.Getfacture(context.cavoirs, Maxid);

                        context.detcavoirs.Add(new detcavoir
                        {
                            cavoirid = cc.cavoirid,
                            produitid = produit.produitid,
                            taxefamilleid = produit.taxefamilleid,
                            qte = 1,
                            ht = m,
                            ttc = m,
                            totalht = m,
                            totalhtnet = m,
                            totalttc = m,
                            totalttcnet = m,
                            remise = 0,
                            remise2 = 0,
                            tva = 0,
                            vtva = 0,

                            taxe1 = 0,
                            vtaxe1 = 0,
                            taxe2 = 0,
                            vtaxe2 = 0,
                            taxe3 = 0,
                            vtaxe3 = 0,
                            taxe4 = 0,
                            vtaxe4 = 0,
                            siteid = CurrentCtickt.siteid,
                            date = System.DateTime.Now,
                        }
                      );
                        context.SaveChanges();
                        // Only the commit returns true. Print goes on printing only after a true
                        // result.
                        context.Database.CommitTransaction();
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // The transaction is rolled back, so no partial credit note remains.
                        context.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message);
                        return false;
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Records a cash-out expense for a return ticket. Unlike the other writes, it runs its
        /// transaction on the shared mycontext.
        /// </summary>
        public void Genererdepense()
        {
            try
            {
                mycontext.Database.BeginTransaction();

                // For example, a net of -7.5 gives an expense amount of 7.500.
                var m = Math.Abs(CurrentCtickt.netapayer);
                m = decimal.Round(m, 3);


                // At most one expense per ticket: if one already exists for this cticketid, the
                // transaction is rolled back and nothing is added.
                var verifdep = mycontext.depenses.Where(x => x.cticketid == CurrentCtickt.cticketid).FirstOrDefault();
                if (verifdep != null)
                {
                    mycontext.Database.RollbackTransaction();
                    return;
                }


                mycontext.depenses.Add(new depense()
                {
                    siteid = mydbinit.mysite.siteid,
                    date = System.DateTime.Now,
                    echeance = System.DateTime.Now,
                    montant = m,
                    modereglementid = 1,
                    statusreglementid = 2,
                    agencebid = mydbinit.CurrentJournalCaisse.agencebid,
                    numero = "",
                    libelle = "Retour Argent",
                    datecreation = DateTime.Now,
                    familledepenseid = 10,
                    cticketid = CurrentCtickt.cticketid,
                    clientid = CurrentCtickt.clientid,
                    observation="",
                    description = "",
                    journalcaisseid=CurrentJournalCaisse.journalcaisseid

                });
                mycontext.SaveChanges();

                mycontext.Database.CommitTransaction();
            }
            catch (Exception ex)
            {
                // The exception is rethrown after rollback, so Print's catch shows it and
                // SaveTicket is not reached.
                mycontext.Database.RollbackTransaction();
                throw;
            }
        }


        /// <summary>
        /// Settles and prints the current ticket, then always ends by calling SaveTicket in
        /// modesave 0 to open the next ticket, unless a step returns or throws first.
        /// </summary>
        public void Print()
        {
            try
            {

                var isgencavoir = false;
                // A return ticket with a negative net must be paid back before it can be closed.
                // The popup shows its number and the rounded absolute amount.
                if (CurrentCtickt.retour && CurrentCtickt.netapayer < 0)
                {


                    var result = Galvalia.Views.Caisse.MypopupRetour.Show("Ticket Retour N° :" + CurrentCtickt.cticketnumero.ToString() + " Montant :" + decimal.Round(Math.Abs(CurrentCtickt.netapayer), 3).ToString());
                    if (result == Galvalia.Views.Caisse.MypopupRetourResult.avoir)
                    {
                        if (isgencavoir == false)
                        {
                            // If the credit note is not written, Print returns before printing or
                            // saving.
                            if (!Genereravoire())
                            {
                                return;
                            }
                            isgencavoir = true;
                        }
                    }
                    else if (result == Galvalia.Views.Caisse.MypopupRetourResult.retour_argent)
                    {
                        if (isgencavoir == false)
                        {
                            Genererdepense();
                            isgencavoir = true;
                        }
                    }
                    else
                    {
                        // Any other popup result cancels the whole Print, leaving the ticket
                        // current.
                        return;
                    }

                    myrefresh();
                    if (isgencavoir)
                    {
                        // Imprimerticket "OUI" prints one copy, "Alert" asks first, and any other
                        // value prints nothing. The cash drawer opens in every case where a
                        // document was generated.
                        if (mydbinit.Imprimerticket == "OUI")
                        {
                            MyPrint(false, 1);
                        }
                        else if (mydbinit.Imprimerticket == "Alert")
                        {

                            if (DXMessageBox.Show("Confirmez l'impression", "Voulez vous imprimer ce ticket ?", System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                            {
                                MyPrint(false, 1);
                            }
                        }


                        mydbinit.open_cash();
                    }

                }
                else
                {

                    // pass_client is the client flagged isventecomptoir. It is dereferenced below,
                    // so such a client must exist.
                    var pass_client = Galvalia.Model.client.GetclientInfo(mycontext.clients).Where(x => x.isventecomptoir == true).FirstOrDefault();

                    // The same payment checks as SaveTicket apply here, but without rounding. For
                    // example, a net of 20 with an acompte of 0 is refused for any client.
                    if ((CurrentCtickt.netapayer > 0 && CurrentCtickt.acompte > 0 && CurrentCtickt.clientid == pass_client.clientid) || (CurrentCtickt.netapayer > 0 && CurrentCtickt.acompte == 0))
                    {
                        DXMessageBox.Show(Galvalia.Localization.ViewResources.Confirmation_Caption, "Vérifier le paiement de ce ticket", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                  


                    int copy_imp = 1;
                    // Two copies are printed when both a net and an acompte are positive. Because
                    // of the check above, that happens only for a client other than pass_client.
                    if (CurrentCtickt.netapayer > 0 && CurrentCtickt.acompte > 0)
                    {
                        copy_imp = 2;
                    }
                    MyPrint(false, copy_imp);
                }

               // Called with the default modesave 0, so the blocked-credit check in SaveTicket
               // applies.
               SaveTicket();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Forwards the duplicate flag and the copy count to the ticket printer, and does nothing
        /// when there is no current ticket.
        /// </summary>
        public void MyPrint(bool  dupliquer=false,int nbrcopy=1)
        {
            try
            {
                if (CurrentCtickt != null)
                {

                    mycalcul.PrintMyTicketCaisse(CurrentCtickt, true, dupliquer, nbrcopy);

                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Adds or updates one line of the current ticket. ISADD chooses between inserting a new
        /// line and updating Selecteddetcticket. The values come from the My* fields set by the
        /// line entry.
        /// </summary>
        private void ExecuteSavedetcticket(object obj)
        {
            try
            {



                // The line is not saved when the ticket has quantity but a net that rounds to 0,
                // or is a return with a net that rounds to 0. For example, totalqte 2 with a net
                // of 0.0004 returns silently.
                if ((CurrentCtickt.totalqte > 0 && decimal.Round(CurrentCtickt.netapayer, 3) == 0) || (CurrentCtickt.retour && decimal.Round(CurrentCtickt.netapayer, 3) == 0))
                {
                    return;
                }


                if (SelectedVendeur == null)
                {

                    DXMessageBox.Show("Information", "Le vendeur est obligatoire !!");
                    return;
                }
                if (Selectedclient == null)
                {

                    DXMessageBox.Show("Information", "Le client est obligatoire !!");
                    return;
                }

                // The product discount cap applies only to sale lines, and only when both the
                // entered discount and remise_max are positive. For example, remise_max 10 with a
                // remise of 15 is refused.
                if (!IsRetour && Myremise > 0 && SelectedProduct.remise_max > 0 && Myremise > SelectedProduct.remise_max)
                {
                    DXMessageBox.Show("Plafon Remise = " + SelectedProduct.remise_max.ToString("0.###"));
                    return;
                }

                if ((ISADD))
                {
                    // A return line needs a sale of the same product to the same client on or
                    // after midnight, periode_retour days ago. For example, with periode_retour 7
                    // and today being the 10th, sales from the 3rd at 00:00 count.
                    if (IsRetour && !mydbinit.ignorercontrolretour)
                    {
                        DateTime mydate = System.DateTime.Now;
                        mydate = mydate.AddDays(-mydbinit.periode_retour);
                        mydate = mydate.Date;
                        var pp = detcticket.GetProduitInfo(mycontext.detctickets.Where(x => x.produitid == SelectedProduct.produitid).Where(x => x.cticket.cticketdate >= mydate && x.cticket.clientid == Selectedclient.clientid)).FirstOrDefault();

                        if (pp == null)
                        {
                            DXMessageBox.Show("Information", "Cet article n'est pas vendu au même client!!");
                            return;
                        }

                    }

                }



                if (mydbinit.AdditionnerProduitticket)
                {
                    if ((ISADD))
                    {



                        // With AdditionnerProduitticket set, a new entry for a product already on
                        // the ticket with the same retour flag is merged into that line. For
                        // example, an existing 2 plus Myqte 3 gives 5.
                        var ctt = (from a in LookUpdetctickets where a.produitid == SelectedProduct.produitid && a.retour == IsRetour select a).FirstOrDefault();
                        if (ctt != null)
                        {
                            Selecteddetcticket = ctt;

                            Selecteddetcticket.qte = Selecteddetcticket.qte + Myqte;
                            Myqte = Selecteddetcticket.qte;
                            RaisePropertyChanged("Myqte");

                            // The price is recalculated for the merged quantity. ISADD is cleared
                            // so the update path below saves the existing line instead of
                            // inserting a new one.
                            Mycalcul_prix("qte");
                            ISADD = false;




                        }

                    }

                }


                // Tax rows are copied by label onto Selecteddetcticket: TVA into tva and vtva, DC
                // into taxe1, FODEC into taxe2. Other labels are ignored. The insert below reads
                // these values from Selecteddetcticket.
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
                VerifFidelite();

                if ((ISADD))
                {

                    Verifsite();
                    using var context = new departmentContext();
                    {
                        // The new line is saved through its own context, and its date is the
                        // ticket's date.
                        var d3 = context.detctickets.Add(new detcticket
                        {
                            cticketid = CurrentCtickt.cticketid,
                            produitid = SelectedProduct.produitid,
                            taxefamilleid = SelectedProduct.taxefamilleid,
                            qte = Myqte,
                            ht = Myht,
                            ttc = Myttc,
                            totalht = Mybrutht,
                            totalhtnet = Mynetht,
                            totalttc = Mytotalttc,
                            totalttcnet = Mynetttc,
                            remise = Myremise,
                            remise2 = Selecteddetcticket.remise2,
                            tva = Selecteddetcticket.tva,
                            vtva = Selecteddetcticket.vtva,
                            taxe1 = Selecteddetcticket.taxe1,
                            vtaxe1 = Selecteddetcticket.vtaxe1,
                            taxe2 = Selecteddetcticket.taxe2,
                            vtaxe2 = Selecteddetcticket.vtaxe2,
                            taxe3 = Selecteddetcticket.taxe3,
                            vtaxe3 = Selecteddetcticket.vtaxe3,
                            taxe4 = Selecteddetcticket.taxe4,
                            vtaxe4 = Selecteddetcticket.vtaxe4,
                            siteid = Mysiteid,
                            stocknegatif = stocknegatif,
                            date = CurrentCtickt.cticketdate,
                            description = Mydescription,
                            surface = 0,
                            retour = IsRetour,
                            totalfidelite = Mytotalfidelite,
                            puttcnet = Mynetttc / Myqte,
                            qtereduction = myqtereduction,
                            prixreduction = myprixreduction,
                            htachat = SelectedProduct.dernachat > 0 ? SelectedProduct.dernachat : SelectedProduct.ht_achat * (1 - (SelectedProduct.remise_achat / 100)),
                            ttcachat = (SelectedProduct.dernachat > 0 ? SelectedProduct.dernachat : SelectedProduct.ht_achat * (1 - (SelectedProduct.remise_achat / 100)))*
                            (1 + (SelectedProduct.dcachat / 100))*
                            (1 + (SelectedProduct.fodecachat / 100))*
                            (1 +  (SelectedProduct.tvaachat / 100))

                        });

                        context.SaveChanges();
                        // The return mode is cleared only after a successful insert, so the next
                        // entry defaults to a sale.
                        IsRetour = false;
                        RaisePropertyChanged("IsRetour");
                    }
                }
                else
                {
                    using var context = new departmentContext();
                    {
                        // An update copies the entered values onto the selected line and
                        // recomputes its purchase costs with the same formula as an insert.
                        Selecteddetcticket.produit = SelectedProduct;
                        Selecteddetcticket.produitid = SelectedProduct.produitid;
                        Selecteddetcticket.qte = Myqte;
                        Selecteddetcticket.qtereduction = myqtereduction;
                        Selecteddetcticket.totalht = Mybrutht;
                        Selecteddetcticket.totalhtnet = Mynetht;
                        Selecteddetcticket.totalttc = Mytotalttc;
                        Selecteddetcticket.totalttcnet = Mynetttc;
                        Selecteddetcticket.remise = Myremise;
                        Selecteddetcticket.description = Mydescription;
                        Selecteddetcticket.totalfidelite = Mytotalfidelite;
                        Selecteddetcticket.htachat = SelectedProduct.dernachat>0? SelectedProduct.dernachat : SelectedProduct.ht_achat *(1 -( SelectedProduct.remise_achat/100));
                        Selecteddetcticket.ttcachat = Selecteddetcticket.htachat * (1 + (SelectedProduct.dcachat / 100)) * (1 + (SelectedProduct.fodecachat / 100)) * (1 + (SelectedProduct.tvaachat / 100));
                        // Attaching and marking Modified writes every column of the line in a
                        // fresh context.
                        context.detctickets.Attach(Selecteddetcticket);
                        context.Entry(Selecteddetcticket).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                        context.SaveChanges();
                    }
                }

                // The grid and totals are reloaded, focus returns to the barcode box for the next
                // scan, and TicketToEncoure is called last.
                remplir_grid();
                myrefresh();


                Vbarcode.Focus();
                TicketToEncoure();
                return;

            }





            catch (Exception ex)
            {
                // The inner exception's message is preferred, since database errors usually carry
                // their detail there.
                MessageBox.Show((ex.InnerException ?? ex).Message, "", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            finally
            {
                // The reduction fields and the description are reset on every exit, including the
                // early returns, so they never leak into the next line.
                myqtereduction = 0;
                myprixreduction = 0;
                Mydescription = "";
            }
        }

        /// <summary>
        /// When the window this handler is attached to closes, the line grid and totals are
        /// reloaded. Any error during reload is ignored.
        /// </summary>
        private void Vv_Closed(object sender, EventArgs e)
        {
            try
            {
                remplir_grid();
                myrefresh();
            }
            catch (Exception ex)
            {

            }
        }




    }
}
