/*
 * Shows, as cards, the cash tickets of the site's other registers configured with
 * "modevalidationvente" = "1", and lets the operator settle them. Opening the window fills the
 * list from open cash journals. Moving to another card reloads that ticket and its lines from the
 * database and updates the header labels. The settle button opens the payment dialog for a normal
 * ticket; for a return ticket with a negative balance it records a credit note or a cash-out
 * expense, may print, then calls the cash routine. Reads and the expense write use one lazily
 * created context kept for the window's life, while the credit note uses its own context and
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Core;
using System.Net.Http;
using System.Net.Http.Headers;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Net.Http.Json;
using System.Windows.Input;
using Galvalia.Model;
using System.Collections.ObjectModel;
using Galvalia.ViewModels;
using System.Collections.Concurrent;
using DevExpress.Mvvm.Xpf;
using Microsoft.EntityFrameworkCore;

using Galvalia.Views.Caisse;

using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;

using System.Windows.Media.Animation;
using System.Runtime;
using DevExpress.Mvvm.UI;

using DevExpress.Mvvm.ViewModel;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour listticketcard.xaml
    /// </summary>
    public partial class Listticketcard : Window,INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for the shared database context; it stays null until mycontext is first
        /// read.
        /// </summary>
        private departmentContext _context = null;
        protected departmentContext mycontext
        {
            // Creates the context on first access and reuses it afterwards, so every query in the
            // window and the expense write share one context instance.
            get => _context ?? (_context = new departmentContext());
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for bindings and does nothing when no handler is attached.
        /// </summary>
        void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));

        }
        public Listticketcard()
        {
            try
            {
                
                // DataContext is set before InitializeComponent so the XAML bindings resolve
                // against this window's properties, such as LookupCtickets and Listedets.
                DataContext = this;
                InitializeComponent();
                // Fills the ticket list once at opening; any error during construction is shown in
                // a message box instead of reaching the caller.
                remplirprod();
                

            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
            

        }
        public bool IsGroup { get; set; }
        bool Isfavori;

        string TypeGroupe = "Tous";
        int Mysiteid { get; set; }
        ObservableCollection<cticket> _LookupCtickets;
        /// <summary>
        /// The setter raises a change only when a different collection is assigned; each refresh
        /// replaces the whole collection rather than editing it.
        /// </summary>
        public ObservableCollection<cticket> LookupCtickets
        {
            get => _LookupCtickets;
            set
            {
                if (value != _LookupCtickets)
                {
                    _LookupCtickets = value;
                    RaisePropertyChanged("LookupCtickets");
                }
            }
        }
        /// <summary>
        /// Rebuilds LookupCtickets in two queries: first the ids of open journals (isclosed false)
        /// that belong to Listecaisses, then the tickets of those journals. Errors are swallowed,
        /// so after a failure the previous list stays bound.
        /// </summary>
        private void remplirprod()
        {
            try
            {
                try
                {
                    // If Listecaisses returns null after a failed lookup, Select throws here and
                    // the inner catch leaves the list as it was.
                    var caisseids =Listecaisses.Select(x => x.caisseid).ToList();
                    // When no register matches, the list is replaced by an empty one without
                    // querying tickets.
                    if (caisseids.Count > 0)
                    {
                        // Tracking is off because the rows are only displayed; the local id list
                        // acts as a membership filter inside the query.
                        var listid = mycontext.journalcaisses.AsNoTracking().Where(x => x.caisseid != null && caisseids.Any(vv => vv == (int)x.caisseid) && x.isclosed == false).Select(x => x.journalcaisseid).ToList();

                        

                     

                        // Keeps tickets whose total and balance both exceed 0.1, or both exceed
                        // 0.1 in absolute value for returns. Example: totalttc -20 and netapayer
                        // -5 pass the second test; totalttc 20 and netapayer 0.05 fail both, so
                        // settled tickets drop out. Sorted newest day first, then highest number
                        // within a day.
                        LookupCtickets = new ObservableCollection<cticket>(cticket.GetblInfo(mycontext.ctickets.AsNoTracking().Where(x => ((x.totalttc > 0.1M && x.netapayer > 0.1M) || (Math.Abs(x.totalttc) > 0.1M && Math.Abs(x.netapayer) > 0.1M)) && x.journalcaisseid != null && listid.Any(vv => vv == (long)x.journalcaisseid))).OrderByDescending(x => x.cticketdate.Date).ThenByDescending(x => x.cticketnumero).ToList());


                    }
                    else
                    {
                        LookupCtickets = new ObservableCollection<cticket>();
                    }
                }
                catch (Exception ex)
                {
                }
               

            }
            catch (Exception e)
            {

            }
        }
        private void gridclt_Loaded(object sender, RoutedEventArgs e)
        {

        }
        private void Viewclt_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
           
        }

        /// <summary>
        /// Passes the key event on to the window's own OnPreviewKeyDown, as the two grid key
        /// handlers below also do; exceptions are ignored.
        /// </summary>
        private void Viewclt_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                var key = e.Key;
                base.OnPreviewKeyDown(e);
            }
            catch (Exception ex)
            {

            }
        }

        private void gridclt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                var key = e.Key;
                base.OnPreviewKeyDown(e);

            }
            catch (Exception ex)
            {



            }
        }

        private void gridclt_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                var key = e.Key;
                base.OnPreviewKeyDown(e);
            }
            catch (Exception ex)
            {

            }
        }

        private void btadd_Click(object sender, RoutedEventArgs e)
        {
        }
        private void comboBox1_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {



           

        }

        /// <summary>
        /// Closes the window; any exception while closing is ignored.
        /// </summary>
        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {

            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void gridclt_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
           
        }
        /// <summary>
        /// Computes hit information for the element under the mouse in mycardview; errors from hit
        /// testing are ignored.
        /// </summary>
        private void gc_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                CardView view = mycardview;

                var dep = (DependencyObject)e.OriginalSource;
                var hit1 = view.CalcHitInfo(dep);
                var inrow = hit1.InRow;

            }
            catch (Exception ex)
            {

            }
        }
        ObservableCollection<Galvalia.ViewModels.Detailvente> _Listedets;
        /// <summary>
        /// Lines of the current ticket, replaced as a whole each time remplirdet loads or clears a
        /// ticket.
        /// </summary>
        public ObservableCollection<Galvalia.ViewModels.Detailvente> Listedets
        {
            get => _Listedets;
            set
            {
                if (_Listedets == value)
                    return;

                _Listedets = value;
                RaisePropertyChanged("Listedets");
            }
        }
        /// <summary>
        /// Loads the ticket afresh from the database, because the card in the list can hold a stale
        /// balance after a payment, then loads its lines and header labels. A null ticket clears
        /// the lines and the labels.
        /// </summary>
        private void remplirdet(cticket ticket)
        {

            try
            {
                if (ticket != null)
                {
                    // Re-reads by id instead of using the passed card; if no row matches,
                    // MycurrentTicket becomes null, the next line throws, and the catch swallows
                    // it.
                    MycurrentTicket = mycontext.ctickets.AsNoTracking().Where(x => x.cticketid == ticket.cticketid).FirstOrDefault();

                    // Lines come from detcticketviews matched on documentid, highest ordre first;
                    // GetInfocticket receives 0 as its second argument.
                    Listedets = new ObservableCollection<Galvalia.ViewModels.Detailvente>(Galvalia.ViewModels.Detailvente.GetInfocticket(mycontext.detcticketviews.AsNoTracking().Where(x => x.documentid == MycurrentTicket.cticketid).OrderByDescending(x => x.ordre), 0));
                    // Copies the fresh balance onto the matching card so the grid shows the
                    // current amount.
                    var kk = LookupCtickets.Where(x => x.cticketid == MycurrentTicket.cticketid).FirstOrDefault();
                    if(kk !=null)
                    {
                        kk.netapayer = MycurrentTicket.netapayer;
                        // A balance under 0.1 in absolute value means the ticket is settled: the
                        // list is reloaded, and remplirprod's filter drops the ticket. The current
                        // ticket is cleared, so the labels below are not refreshed.
                        if(Math.Abs(kk.netapayer) < 0.1M)
                        {
                            remplirprod();
                            MycurrentTicket = null;
                        }

                    }    
                    if (MycurrentTicket != null)
                    {
                        // The labels show the ticket number, its total and its remaining balance,
                        // both amounts with three decimals.
                        txtdocnumero.Text = string.Format("Ticket N° :{0}", MycurrentTicket.cticketnumero);
                        txttotttc.Text = string.Format("TotalTTC ={0}", MycurrentTicket.totalttc.ToString("# ##0.000"));
                        txtreste.Text = string.Format("Reste ={0}", MycurrentTicket.netapayer.ToString("# ##0.000"));
                    }
                }
                else
                {
                    MycurrentTicket=null;
                    Listedets = new ObservableCollection<Galvalia.ViewModels.Detailvente>();
                    txtdocnumero.Text = "";
                    txttotttc.Text = "";
                    txtreste.Text = "";
                }

            }
            catch (Exception ex)
            {

            }

        }
        /// <summary>
        /// Ticket last loaded by remplirdet; the settle button acts on it and does nothing while it
        /// is null.
        /// </summary>
        cticket MycurrentTicket { get; set; }
        /// <summary>
        /// Each change of current card reloads the detail; an empty selection, or one that is not a
        /// cticket, clears it.
        /// </summary>
        private void gridtc_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            try
            {
                var gridHelper = gridtc.CurrentItem as cticket;
                if (gridHelper != null)
                {
                    
                    remplirdet(gridHelper);

                }
                else
                {
                    remplirdet(null);
                }

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Records the refund of a return ticket as a credit note for the absolute balance rounded
        /// to 3 decimals. For example, netapayer -12.3456 gives 12.346 as total, net and TTC, with
        /// zero tax and discount. Returns true only after commit; any failure rolls back, shows the
        /// message and returns false.
        /// </summary>
        public bool Genereravoire(cticket CurrentCtickt)
        {
            try
            {
                // The number is taken from mycontext for the current year before the transaction
                // opens; it is used again below to find the saved credit note.
                long numero = cavoir.Getnumber(mycontext.cavoirs, DateTime.Now.Year);

                decimal montantretour = decimal.Round(Math.Abs(CurrentCtickt.netapayer), 3);
                // A separate context carries the transaction, so these writes are independent of
                // the window's shared context.
                using (var mymodel = new departmentContext())
                {
                    try
                    {

                        mymodel.Database.BeginTransaction();

                        cavoir newAvoir = new cavoir {cavoirnumero=numero, cavoirdate=DateTime.Now, datecreation=DateTime.Now, clientid=CurrentCtickt.clientid, etatfactureid=1, modepieceid=CurrentCtickt.modepieceid, siteid=CurrentCtickt.siteid, totalbrutht=montantretour, totalnetht=montantretour, remise=0, totalqte=1, vremise=0, totalttc=montantretour, totaltva=0, netapayer = montantretour, droittimbre=0,cticketid= CurrentCtickt.cticketid };
                        mymodel.cavoirs.Add(newAvoir);
                        // Saved first so the header row exists in the database; it is then read
                        // back by number to get the cavoirid for its line.
                        mymodel.SaveChanges();
                        // The single line uses the product whose lower-cased label equals "bon
                        // d'achat"; if none exists, reading its fields throws and the catch rolls
                        // back the credit note.
                        var  produitinfo = mycontext.produits.FirstOrDefault(x => x.produitlibelle.ToLower() == "bon d'achat");
                        var avoircree = cavoir.Getfacture(mymodel.cavoirs, numero);

                        mymodel.detcavoirs.Add(new detcavoir {cavoirid=avoircree.cavoirid,produitid=produitinfo.produitid,taxefamilleid= produitinfo.taxefamilleid,qte=1,ht=montantretour,ttc=montantretour,totalht=montantretour,totalhtnet=montantretour,totalttc=montantretour,totalttcnet=montantretour,remise=0,remise2=0,tva=0,vtva=0,taxe1=0,vtaxe1=0,taxe2=0,vtaxe2=0,taxe3=0,vtaxe3=0,taxe4=0,vtaxe4=0,siteid=CurrentCtickt.siteid,date=DateTime.Now });
                        mymodel.SaveChanges();

                        // Commits only after both saves succeed, so the header and its line are
                        // stored together or not at all.
                        mymodel.Database.CommitTransaction();
                        return true;

                    }
                    catch (Exception ex)
                    {

                        mymodel.Database.RollbackTransaction();

                        DXMessageBox.Show(ex.Message);
                        return false;
                    }
                }
               
               


            }
            catch (Exception ex)
            {
                // The outer catch covers failures before the transaction starts, such as the
                // number lookup.
                MessageBox.Show(ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Records a cash refund as an expense labelled "Retour Argent" for the absolute balance
        /// rounded to 3 decimals. The expense is linked to the ticket, its client and its journal,
        /// and is written on the shared context inside a transaction.
        /// </summary>
        public void Genererdepense(cticket CurrentCtickt)
        {

            try
            {

                // The transaction begins before the duplicate check and covers both the check and
                // the insert.
                mycontext.Database.BeginTransaction();
                decimal montantretour = decimal.Round(Math.Abs(CurrentCtickt.netapayer), 3);
                // If an expense already exists for this ticket, nothing is written and the refund
                // stops with an error, so a cash refund is recorded at most once per ticket.
                var depenseexistante = mycontext.depenses.Where(x => x.cticketid == CurrentCtickt.cticketid).FirstOrDefault();
                if(depenseexistante !=null)
                {
                    throw new InvalidOperationException("Un retour argent existe déjà pour ce ticket.");
                }    
                // Site and agency come from mydbinit's current site and current cash journal, not
                // from the ticket; payment mode, status and expense family are fixed literal ids.
                mycontext.depenses.Add(new depense {siteid=mydbinit.mysite.siteid, date=DateTime.Now, echeance=DateTime.Now,montant=montantretour,modereglementid=1,statusreglementid=2,agencebid=mydbinit.CurrentJournalCaisse.agencebid,numero="", libelle="Retour Argent",datecreation=DateTime.Now,familledepenseid=10,cticketid= CurrentCtickt.cticketid,clientid= CurrentCtickt.clientid,observation="",description="",journalcaisseid= CurrentCtickt.journalcaisseid });
                mycontext.SaveChanges();

                mycontext.Database.CommitTransaction();

            }
            catch (Exception ex)
            {
                mycontext.Database.RollbackTransaction();
                // The error is rethrown after rollback. The caller's catch shows it, and the
                // print and drawer steps are skipped.
                throw;
            }     





        }
        /// <summary>
        /// Prints the given ticket through mycalcul.PrintMyTicketCaisse, passing true, the
        /// duplicate flag and the copy count. A null ticket prints nothing, and errors only show a
        /// message.
        /// </summary>
        public void MyPrint(bool dupliquer = false, int nbrcopy = 1, cticket CurrentCtickt=null)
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
        private void btreglement_Click(object sender, RoutedEventArgs e)

        {

            // Set once a credit note or an expense has been written; it gates the print, cash and
            // reload steps.
            bool succes = false;
            try
            {

               
                if (MycurrentTicket == null)
                    return;

                // A return ticket whose balance, rounded to 3 decimals, is below 0.1 takes the
                // refund path; for example -12.3456 rounds to -12.346. All other tickets,
                // including returns with a positive balance, open the payment dialog.
                if(MycurrentTicket.retour && decimal.Round(MycurrentTicket.netapayer,3)< (0.1M))
                {
                    // The popup shows the ticket number and the absolute amount; any choice other
                    // than credit note or cash refund returns without writing anything.
                    var choix = MypopupRetour.Show("Ticket Retour N° :" + MycurrentTicket.cticketnumero.ToString() + " Montant :" + decimal.Round( Math.Abs(MycurrentTicket.netapayer),3).ToString());
                    if (choix == MypopupRetourResult.avoir && succes==false)
                    {
                        // A failed credit note has already shown its message, so the handler
                        // returns without printing.
                        if (!Genereravoire(MycurrentTicket))
                        {
                            return;
                        }
                        succes = true;

                    }
                    else if (choix == MypopupRetourResult.retour_argent && succes == false)
                    { 
                        // Genererdepense rethrows on failure, so the steps after it are skipped
                        // and the outer catch shows the error.
                        Genererdepense(MycurrentTicket); 
                        succes = true;
                    }
                    else
                    {
                        return;
                    }    
                    if(succes==true)
                    {
                        // Printing is offered only when the Imprimerticket setting is "OUI" or
                        // "Alert", and only after the user confirms.
                        if (mydbinit.Imprimerticket == "OUI" || mydbinit.Imprimerticket == "Alert")
                        {
                            MessageBoxResult result = DXMessageBox.Show("Confirmez l'impression", "Voulez vous imprimer ce ticket ?", MessageBoxButton.YesNo, MessageBoxImage.Question);
                            if (result == MessageBoxResult.Yes)
                            {
                                MyPrint(false, 1, MycurrentTicket);

                            }
                                                  }


                        // open_cash runs after either kind of refund, whether or not the ticket
                        // was printed.
                        mydbinit.open_cash();
                     
                    }
                    if(succes==true)
                    {
                        // Reloads the ticket from the database so the list and the labels reflect
                        // what the refund wrote.
                        remplirdet(MycurrentTicket);
                    }    

                }
                else
                {

                    // The payment dialog's view model gets its own unit of work, keyed on the
                    // ticket id.
                    ViewModelInitInfo mvmcinfo = new ViewModelInitInfo()
                    {
                        UnitOfWorkPolicy = UnitOfWorkPolicy.CreateOwn,
                        PrimaryKey = MycurrentTicket.cticketid,
                        UnitOfWorkFactory = null,
                        IsSharedTreeRoot = false
                    };
                    var docid = string.Format("Reglement Ticket {0}", MycurrentTicket.cticketid);          
                    var reglementvm = creglementcaisseViewModel.Create(null, mvmcinfo, docid);
                    // Links the payment view model to this window as its parent.
                    reglementvm.ParentViewModel = this;

                    creglementcaisseView creglement = new creglementcaisseView(MycurrentTicket, 1)
                {
                    DataContext = reglementvm

                };
                // The Closed handler is attached before ShowDialog, which blocks until the dialog
                // closes; the handler then reloads the ticket so a payment shows in its balance.
                creglement.Closed += Creglement_Closed;
                creglement.ShowDialog();
                }    
               
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

           
              
             
              
          




        }

        /// <summary>
        /// Runs when the payment dialog closes and reloads the current ticket, if any, so its
        /// lines, balance and list entry are current.
        /// </summary>
        private void Creglement_Closed(object sender, EventArgs e)
        {
            try
            {
                if (MycurrentTicket != null)
                    remplirdet(MycurrentTicket);


            }
            catch (Exception ex)
            {

            }



        }

        List <caisse> _Listecaisses;
        /// <summary>
        /// Registers of the current site, other than mydbinit's own register, that have a
        /// "modevalidationvente" config entry with value "1". The list is computed on first read
        /// and cached; after an error the getter returns null and tries again on the next read.
        /// </summary>
        public List<caisse> Listecaisses
        {
            get
            {
                try
                {
                    if (_Listecaisses == null)

                    {

                        // Matching config rows are fetched first, then the distinct register ids
                        // are taken in memory.
                        var caissesvalidation = mycontext.caisseconfigs.AsNoTracking().Where(x => x.caisseid != mydbinit.mycaisse.caisseid && x.libelle == "modevalidationvente" && x.value=="1").ToList().Select(x => x.caisseid).Distinct().ToList(); ;
                       
                            _Listecaisses = mycontext.caisses.AsNoTracking().Where(x => x.siteid == mydbinit.mysite.siteid && caissesvalidation.Any(vv => vv == x.caisseid)).ToList();

                           

                        

                    }


                    return _Listecaisses;
                }
                catch (Exception ex)
                {

                }
                return null;
            }
            set
            {

                _Listecaisses = value;
                RaisePropertyChanged("Listecaisses");
            }
        }
        int _Mycaisseid;
        /// <summary>
        /// Assigning a different value reloads the ticket list; assigning the same value does
        /// nothing.
        /// </summary>
        public virtual int Mycaisseid
        {
            get => _Mycaisseid;
            set
            {
                if (_Mycaisseid == value)
                    return;

                _Mycaisseid = value;
                RaisePropertyChanged("Mycaisseid");
                remplirprod();
            }
        }

        private void comboindicateur_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            
        }
        /// <summary>
        /// Reloads the ticket list from the database on demand; errors are ignored.
        /// </summary>
        private void btactualiser_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                remplirprod();
            }
            catch (Exception ex)
            {

            }
        }
    }
}
