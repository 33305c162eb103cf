/*
 * Backs the credit-settlement dialog for one cash ticket: it shows the ticket's client and rounded
 * remaining amount, lets the user pick an existing client not blocked for credit or enter a new
 * one, and records a payment. ValiderReglementCredit does the writes in one transaction on its own
 * context, then commits, reloads the ticket, may print it and refreshes the shared cash screen.
 * Lookups and the reload go through a separate, longer-lived context, outside that transaction.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using Syncfusion.Windows.Controls.Input;
using System;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Keyboard = System.Windows.Input.Keyboard;

namespace Galvalia.Views
{
    public class ReglementcreditViewModel : ViewModelBase
    {
        /// <summary>
        /// Created on first use through mycontext; it serves the client lookup, the duplicate-name
        /// check and the ticket reload, while writes use a per-call context.
        /// </summary>
        private departmentContext _context;
      
        private decimal _mymontant;

        protected departmentContext mycontext
        {
            get { return _context ?? (_context = new departmentContext()); }
        }

        public cticket Myticket { get; set; }

        public string Mytitle { get; set; }

        public string Myclient { get; set; }

        /// <summary>
        /// The ticket's netapayer rounded to three decimals, e.g. 12.34567 becomes 12.346; set
        /// again after each validation.
        /// </summary>
        public decimal MyReste { get; set; }
        public ReglementcreditViewModel(cticket myticket)

        {
            // Setting IsNewClient to false here also sets Isclient to true. An exception at any
            // step, such as a ticket without a loaded client, is swallowed and leaves the later
            // properties unset.
            try
            {
                Myticket = myticket;
                RaisePropertyChanged(nameof(Myticket));
                Myclientid = Myticket.clientid;
                RaisePropertyChanged(nameof(Myclientid));
                IsNewClient = false;
                RaisePropertyChanged(nameof(IsNewClient));
                Myclient = myticket.client.nom;
                MyReste = decimal.Round(Myticket.netapayer,3);
                RaisePropertyChanged(nameof(Myclient));
                RaisePropertyChanged(nameof(MyReste));
            }
            catch (Exception)
            {
            }
        }



        /// <summary>
        /// Each read builds a new collection from a fresh query, listing only clients whose
        /// bloquercredit flag is false.
        /// </summary>
        public ObservableCollection<client> LookupClient { get { return new ObservableCollection<client>(mycontext.clients.Where(x =>x.bloquercredit==false)); } }


        public decimal MyMontant

        {
            get { return _mymontant; }
            set { _mymontant = value; this.RaisePropertyChanged(nameof(MyMontant)); }
        }




        /// <summary>
        /// Starts as the ticket's client id and is reset to 0 when IsNewClient becomes true;
        /// ValiderReglementCredit relies on Selectedclient instead.
        /// </summary>
        public long Myclientid { get; set; }



        private client selectedclient;

        public client Selectedclient
        {
            get
            {
                return selectedclient;
            }
            set
            {
                if (selectedclient == value)
                {
                    return;
                }

                selectedclient = value;
                RaisePropertyChanged(nameof(Selectedclient));
            }
        }


        

        /// <summary>
        /// Name and phone of the client to create when IsNewClient is true; the name is also what
        /// duplicates are rejected by and what the new row is re-read by.
        /// </summary>
        public string MyraisonClient { get; set; }

        public string MytelClient { get; set; }

        public bool Isclient { get; set; }

        private bool _IsNewClient = true;
        public bool IsNewClient
        {
            get { return _IsNewClient; }
            // True clears Isclient, Myclientid and Selectedclient so an earlier pick cannot be
            // used for the new client; false only sets Isclient. Both flags are notified on every
            // assignment, even an unchanged one.
            set
            {
                _IsNewClient = value;
                if (_IsNewClient == false)
                {
                    Isclient = true;


                }
                else
                {
                    Isclient = false;
                    Myclientid = 0;
                    Selectedclient = null;
                    RaisePropertyChanged(nameof(Myclientid));
                    RaisePropertyChanged(nameof(Selectedclient));
                }


                RaisePropertyChanged(nameof(IsNewClient));
                RaisePropertyChanged(nameof(Isclient));
            }

        }



        public System.Windows.Input.ICommand ValiderCreditCommand
        {
            // A new command is created on each read; it passes its parameter, the dialog window,
            // to ValiderReglementCredit.
            get { return new Command(ValiderReglementCredit, true); }
        }
        public void ValiderReglementCredit(object obj)
        {
            try
            {

               
                // Writes go through this per-call context and its transaction. An early return
                // leaves the transaction uncommitted when the context is disposed, and also skips
                // printing, the cash screen refresh and closing the window.
                using (departmentContext context = new departmentContext())
                {
                    context.Database.BeginTransaction();
                    try
                    {
                        decimal rendu=0;
                        if(IsNewClient == true)
                        {
                            // The duplicate check compares exact names through mycontext, which
                            // reads outside this transaction.
                            if (mycalcul.Count(mycontext.clients.Where(x => x.nom == MyraisonClient)) > 0)
                            {
                                DXMessageBox.Show("Client existe déja");
                                return;
                            }
                            // The new client goes into the first client family returned; with no
                            // family at all, the resulting error reaches the outer catch.
                            int clientfamilleid = mycontext.clientfamilles.FirstOrDefault().clientfamilleid;
                            
                            string mycodeclt = Model.client.GetCode(mycontext.clients.AsNoTracking(), null, 0);
                            context.clients.Add(new Model.client { nom = MyraisonClient, tel = MytelClient, clientcode = mycodeclt,  clientfamilleid = clientfamilleid });
                            // Saved now so the row exists and gets its key; it is then re-read by
                            // name through the same context, which sees its own uncommitted
                            // insert.
                            context.SaveChanges();
                            Selectedclient = context.clients.Where(x => x.nom == MyraisonClient).FirstOrDefault();
                        }
                        if (Selectedclient == null)
                        {
                            DXMessageBox.Show("Client non valide");
                            return;
                        }
                        if (Selectedclient.nom == "Passager")
                        {
                            DXMessageBox.Show("Veuillez choisir  un client valide");
                            return;
                        }
                        // Kept so the in-memory ticket can be restored if the payment insert fails
                        // and the transaction, including the client change, is rolled back.
                        var oldclientid = Myticket.clientid;
                        var oldclient = Myticket.client;
                        var oldjournalcaisseid = Myticket.journalcaisseid;
                        // The ticket is rewritten only when the client changes, and is then also
                        // moved to the current cash journal. Marking the attached entity Modified
                        // makes EF Core update every column, not only the three changed ones.
                        if(Selectedclient.clientid!=Myticket.clientid)
                        {
                            Myticket.clientid = Selectedclient.clientid;
                            Myticket.client = Selectedclient;
                            Myticket.journalcaisseid = mydbinit.CurrentJournalCaisse.journalcaisseid;
                            context.ctickets.Attach(Myticket);
                            context.Entry(Myticket).State = EntityState.Modified;
                            context.SaveChanges();
                        }


                        // With an amount of zero or less, no payment is written and only the
                        // client change, if any, is committed.
                        if (MyMontant > 0)
                        {


                            try
                            {


                                if (MyMontant < 0)
                                {
                                    DXMessageBox.Show("Information", "Montant non valide", MessageBoxButton.OK, MessageBoxImage.Error);
                                    return;
                                }
                              
                                // Change is netapayer minus the amount, so it is zero or negative,
                                // and the recorded amount never exceeds the amount due. E.g. due
                                // 50, paid 80: rendu is -30 and newmontant 50; paid 30: rendu 0
                                // and newmontant 30.
                                if(MyMontant < Myticket.netapayer) 
                                {
                                    rendu = 0;
                                }
                                else
                                {
                                    rendu = Myticket.netapayer - MyMontant;
                                }

                                    decimal newmontant = MyMontant+ rendu;

                                var reglement= context.creglements.Add(new creglement
                                {

                                    clientid = Selectedclient.clientid,
                                    siteid = 100,
                                    date = DateTime.Now,
                                    echeance = DateTime.Now,
                                    montant = newmontant,
                                    montantnet = newmontant,
                                    journalcaisseid = mydbinit.CurrentJournalCaisse.journalcaisseid,
                                    modereglementid = 1,
                                    statusreglementid = 2,
                                    
                                    numero = "",
                                    raisonreglement = "",
                                    agencereglement = "",
                                    telreglement = "",
                                    observation = "",
                                    description = "",
                                    typeid = 1,
                                    rendu = rendu,
                                    agencebid = mydbinit.CurrentJournalCaisse.agencebid,
                                    
                                });
                                // Saving here gives reglement.Entity its generated creglementid,
                                // which the detail line needs.
                                context.SaveChanges();

                                // The detail line ties the payment to this ticket through
                                // documentid, copying the payment's amount and status.
                                context.creglementdets.Add(new creglementdet
                                {
                                    creglementid = reglement.Entity.creglementid,
                                    clientid = Selectedclient.clientid,
                                    montant = reglement.Entity.montant,
                                    journalcaisseid = mydbinit.CurrentJournalCaisse.journalcaisseid,
                                    statusreglementid = reglement.Entity.statusreglementid,
                                    documentid = Myticket.cticketid,
                                    typeid = 1
                                });
                                context.SaveChanges();


                            }
                            catch (Exception ex)
                            {
                                // A failure while writing the payment rolls back everything since
                                // BeginTransaction, restores the ticket fields changed above,
                                // shows the error and stops without printing or closing.
                                context.Database.RollbackTransaction();
                                Myticket.clientid = oldclientid;
                                Myticket.client = oldclient;
                                Myticket.journalcaisseid = oldjournalcaisseid;
                              
                                DXMessageBox.Show(ex.Message);
                                return;
                            }


                        }

                        context.Database.CommitTransaction();

                        // Myticket is replaced by an untracked copy read by its id through
                        // mycontext; its netapayer then decides the change panel and MyReste.
                        cticket ticket = cticket.GetblInfo(mycontext.ctickets.AsNoTracking().Where(x=>x.cticketid == Myticket.cticketid)).FirstOrDefault();

                        Myticket = ticket;
                        // The change panel appears only when nothing remains to pay and change was
                        // given; with rendu -30 it receives -30 and the typed amount.
                        if (decimal.Round(Myticket.netapayer, 3)== 0 && Math.Abs(rendu) >  0)
                        {

                            var frm = new RenduPanel(rendu, MyMontant);
                            frm.ShowDialog();
                        }

                        Myclient = Myticket.client.nom;
                        MyReste = decimal.Round(Myticket.netapayer, 3); 
                        RaisePropertyChanged(nameof(Myclient));
                        RaisePropertyChanged(nameof(MyReste));
                    }
                    catch (DbException es)
                    {

                        // Only database errors are caught here, after which printing and the
                        // refresh still run; other exceptions reach the outer catch, which skips
                        // them.
                        DXMessageBox.Show(es.Message);
                    }

                    // Printing follows the Imprimerticket setting: OUI prints at once, Alert asks
                    // first, and any other value prints nothing.
                    if (mydbinit.Imprimerticket == "OUI")
                    {
                        mycalcul.PrintMyTicketCaisse(Myticket, true, false, 2);

                    }
                    else if (mydbinit.Imprimerticket == "Alert")
                    {
                        if (DXMessageBox.Show("Confirmez l'impression", "Voulez vous imprimer ce ticket ?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)

                            mycalcul.PrintMyTicketCaisse(Myticket, true, false, 2);
                    }

                    caisseViewModel.DefaultCaisse.myrefresh();
                    caisseViewModel.DefaultCaisse.SaveTicket(0);
                }


                if (obj != null)
                {

                    var window = (obj as Window);
                    window.Close();

                }


            }
            catch (Exception es)
            {

                DXMessageBox.Show(es.Message);
            }
        }


        public System.Windows.Input.ICommand printCommand
        {
            get { return new Command(print, true); }
        }

        /// <summary>
        /// Reprints the current ticket with the same arguments used after validation.
        /// </summary>
        public void print(object obj)
        {
            try
            {


                mycalcul.PrintMyTicketCaisse(Myticket, true, false, 2);


            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);

            }
        }

        public System.Windows.Input.ICommand MycloseCommand
        {
            get { return new Command(Myclose, true); }
        }

        /// <summary>
        /// Closes the dialog without writing anything, after refreshing the shared cash screen.
        /// </summary>
        public void Myclose(object obj)
        {
            try
            {

                caisseViewModel.DefaultCaisse.myrefresh();
                if (obj != null)
                {

                    var window = (obj as Window);
                    window.Close();

                }


            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
    }
}
