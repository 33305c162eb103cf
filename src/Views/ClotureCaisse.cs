/*
 * Closes a cash-register journal. When the window loads, initdetcloture checks the current
 * journal's tickets and builds recepttejournees, with one row per payment mode holding a computed
 * total and a counted total; the window is its own DataContext, so it binds to that list. The save
 * button runs btsave_Click, which closes only the current journal, or hands over to
 * cloturecaisseguichet when mydbinit.modevalidationvente is 2, which closes every linked open
 * journal at the site. Both paths re-check the tickets and derive sales, discount, expense and
 * per-mode totals from the ticket, payment and expense views. They then copy those totals onto
 * journalcaisses rows inside one transaction. The counted totals give the physical receipt and its
 * gap against the net receipt, and after a committed close the journal is printed and the window
 * closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour ClotureCaisse.xaml
    /// </summary>
    public partial class ClotureCaisse : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Creates one departmentContext the first time it is read and reuses it for every later
        /// query in the window. Both save paths write through a separate departmentContext that
        /// they open themselves. Assigning a new context raises PropertyChanged so that bindings
        /// refresh.
        /// </summary>
        protected departmentContext mycontext
        {
            get
            {
                if (_context == null)
                    _context = new departmentContext();
                return _context;
            }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        /// <summary>
        /// Backing field for mycontext; it stays null until the property is first read.
        /// </summary>
        private departmentContext _context;
        /// <summary>
        /// Backing field for recepttejournees; it is replaced by a new list each time
        /// initdetcloture runs.
        /// </summary>
        private List<recepttejournee> _recepttejournees;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name, and does nothing when no handler is
        /// attached. Callers pass the property name as a literal string, so renaming a property
        /// means updating that string as well.
        /// </summary>
        void RaisePropertyChanged(string propertyName)
        {

            // Raise PropertyChanged event
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Makes the window its own DataContext so XAML bindings resolve against its properties. It
        /// then fills the two date editors and takes the journal to close from
        /// mydbinit.CurrentJournalCaisse. Any exception in this setup is caught without a message,
        /// and fields not yet reached keep their defaults.
        /// </summary>
        public ClotureCaisse()
        {
            try
            {
                InitializeComponent();
                this.DataContext = this;
                this.Title = "Cloture Caisse ";
                // The closing date shown here is the time the window was built. Both save paths
                // stamp datecloture again with DateTime.Now when the close is written.
                mydateouverture.DateTime = mydbinit.CurrentJournalCaisse.dateouverture;
                mydatecloture.DateTime = DateTime.Now;
                myjournee = mydbinit.CurrentJournalCaisse;
                // idcloture starts as the current journal's id, and initdetcloture and
                // btsave_Click filter on it. cloturecaisseguichet changes it while looping and
                // sets it back before printing.
                idcloture = mydbinit.CurrentJournalCaisse.journalcaisseid;
                remplir_det();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// The journal being closed. btsave_Click writes its computed totals directly onto this
        /// object before copying them to the database row.
        /// </summary>
        private journalcaisse myjournee { get; set; }
        /// <summary>
        /// Journal id used to scope the ticket, payment and expense queries, and passed to
        /// mycalcul.printjournalcaisse after a committed close.
        /// </summary>
        private long idcloture { get; set; }
        /// <summary>
        /// Called from Window_Loaded. Refuses to go on when the journal still has blocking tickets;
        /// otherwise it rebuilds recepttejournees with one row for the opening float and one or
        /// more rows per visible payment mode. Returns true only after every row has been added. A
        /// blocking ticket shows its reason and returns false, and an exception shows its message
        /// and returns false; either way Window_Loaded then closes the window.
        /// </summary>
        private bool initdetcloture()
        {
            var retour = false;
            try
            {
                var caisseballance = mydbinit.Isbalance;
                // Loads every ticket of the journal into memory once, so the three checks below
                // filter this list without further queries.
                var mytickets = (from cc in mycontext.cticketsviews.Where(x => x.journalcaisseid == idcloture)
                                 select cc).ToList();
                // Any ticket whose etatblid is 2 stops the close, and the message states how many
                // there are.
                var myticketsencours = (from cc in mytickets where cc.etatblid == 2 select cc).ToList();
                if (myticketsencours.Count > 0)
                {
                    DXMessageBox.Show("Information", "Il existe " + myticketsencours.Count + " tickets En attente !! Veuillez les vérifier");
                    return false;
                }
                // Counter-sale tickets that carry a deposit smaller than their total also stop the
                // close. Amounts are compared after rounding to three decimals, so totalttc
                // 50.0004 against acompte 50 counts as fully covered.
                if(mycalcul.Count((from cc in mytickets where cc.isventecomptoir == true && decimal.Round(cc.acompte, 3) > 0 && decimal.Round(cc.totalttc, 3) > decimal.Round(cc.acompte, 3) select cc)) > 0)
                {
                    DXMessageBox.Show("Information", "Il existe des  accomptes sur Passager !! Veuillez les vérifier !!");
                    return false;
                }
                // A ticket that still owes money, has no deposit and has bloquercredit set stops
                // the close. The same kind of ticket with bloquercredit false is later summed into
                // totalcredit instead.
                if (mycalcul.Count((from cc in mytickets where decimal.Round(cc.netapayer, 3) > 0 && decimal.Round(cc.acompte, 3) == 0 && cc.bloquercredit == true select cc)) > 0)
                {
                    DXMessageBox.Show("Information", "Il existe des tickets non payés!! Veuillez les vérifier !!");
                    return false;
                }

                // Only modes marked visible and not hidden for the till take part. They are
                // fetched in priorite order but re-sorted by modereglementid when the rows are
                // built.
                var modes = mycontext.modereglements.Where(x => x.isvisible == true && x.hideincaisse == false).OrderBy(x => x.priorite).ToList();
                // A fresh list replaces the previous one, so running this method again does not
                // append duplicate rows.
                recepttejournees = new List<recepttejournee>();
                var myreglements = (from cc in mycontext.creglementsviews.Where(x => x.journalcaisseid == idcloture) select cc).ToList();
                var mycven = (from cc in myreglements where cc.montant > 0 select cc).ToList();
                var myvdep = (from cc in mycontext.depenses.Where(x => x.journalcaisseid == idcloture) select cc).ToList();
                var myclv = new ObservableCollection<creglementsview>((from cc in myreglements where cc.montant > 0 select cc).ToList());
                // Groups the positive payments by mode, leaving out modes 7 and 13, and keeps the
                // sums of montant and montantecart for each mode. Example: two mode-1 payments of
                // 40 and 60 give Key 1 with vmontant 100.
                var myrecapnew = myclv.Where(x => x.modereglementid != 7 && x.modereglementid != 13).GroupBy(x => x.modereglementid).Select(x => new { Key = x.Key, vmontant = x.Sum(j => j.montant), vecard = x.Sum(j => j.montantecart) });
                var depenseticket= (from cc in myvdep where cc.cticketid.HasValue  && cc.familledepenseid==10 select cc);
                // Total of expenses not linked to any ticket; it is taken off the mode-1 computed
                // total.
                var depenseticket2 = (from cc in myvdep where !cc.cticketid.HasValue select cc).Sum(x => x.montant);
                // Total of expenses linked to a ticket with familledepenseid 10; it is also taken
                // off the mode-1 computed total.
                var mydepenseticket = (from cc in myvdep where cc.cticketid.HasValue && cc.familledepenseid == 10 select cc).Sum(x => x.montant);
                var myc = mydepenseticket;
                var myc2 = depenseticket2;

                // Gift-cheque types, used below to label the mode-55 rows by their libelle.
                var typescheques = (from cc in mycontext.typechequecadeaus select cc).ToList();

                if (true)
                {
                    var cax = myjournee.fondcaisse;

                    // Row id 0 carries the opening float, with equal computed and counted amounts
                    // and a zero gap. Both save paths sum only rows with id above 0, so this row
                    // never enters the physical receipt.
                    recepttejournees.Add(new recepttejournee() { id = 0, libelle = "Font de Caisse", nbr = 0, totalcalcule = cax, totalcompte = cax, ecart = 0 });


                    var refdepp = myc2;
                    var depenseticketmontant = myc;
                    var depcadeau = 0;

                    // Rows follow modereglementid order whatever the priorite. Each mode other
                    // than 55 gets exactly one row even without payments, and its computed total
                    // is then 0.
                    foreach (var item in modes.Where(x => x.modereglementid != 7 && x.modereglementid != 13).OrderBy(x => x.modereglementid))
                    {
                        // Mode 1's computed total is its positive payments minus both expense
                        // totals; for example, payments 1000, untied expenses 150 and ticket
                        // expenses 50 give 800. Modes 8 and 5 add their montantecart to montant,
                        // and every other mode shows its plain montant sum. totalcompte starts at
                        // 0 and is the value the save paths read back as the counted amount.
                        if (item.modereglementid != 55)
                            recepttejournees.Add(new recepttejournee()
                            {
                                id = item.modereglementid,
                                id2 = 0,
                                libelle = item.libelle,
                                nbr = 0,
                                totalcalcule = item.modereglementid == 1 ? ((myrecapnew.Where(x => x.Key == item.modereglementid && x.vmontant > 0).Sum(x => x.vmontant)) - refdepp - depenseticketmontant - depcadeau) : (item.modereglementid == 8 || item.modereglementid == 13 || item.modereglementid == 5 ? (myrecapnew.Where(x => x.Key == item.modereglementid).Sum(x => x.vmontant) + myrecapnew.Where(x => x.Key == item.modereglementid).Sum(x => x.vecard)) : myrecapnew.Where(x => x.Key == item.modereglementid).Sum(x => x.vmontant)),
                                totalcompte = 0,
                                ecart = 0,
                            });
                        else
                        {
                            // Mode 55 becomes one row per typechequecadeauid found among positive
                            // mode-55 payments, each showing montant plus montantecart. Two cheque
                            // types therefore give two rows, and a journal without such payments
                            // gives none.
                            foreach (var myitem in mycven.Where(x => x.modereglementid == 55).GroupBy(x => x.typechequecadeauid).Select(x => new { Key = x.Key, vmontant = x.Sum(j => j.montant), vecard = x.Sum(j => j.montantecart), typechequecadeauid = x.FirstOrDefault().typechequecadeauid }))
                            {
                                string valt = "";
                                // The label suffix is the type's libelle when the payment has a
                                // type present in typescheques. Otherwise the suffix is empty and
                                // the label ends in ().
                                if (myitem.typechequecadeauid != null && typescheques.Where(x=>x.typechequecadeauid == myitem.typechequecadeauid.Value).FirstOrDefault() != null)
                                {
                                    valt = typescheques.Where(x => x.typechequecadeauid == myitem.typechequecadeauid.Value).FirstOrDefault().libelle;
                                }
                                // id2 keeps the cheque type so the save paths can find its
                                // deduction rate; a payment with no type is filed under id2 1.
                                recepttejournees.Add(new recepttejournee() { id = 55,id2 = myitem.typechequecadeauid.HasValue ? myitem.typechequecadeauid.Value : 1 ,libelle = item.libelle+" ("+valt+")", nbr = 0, totalcalcule = myitem.vmontant+myitem.vecard, totalcompte =0, ecart =0 });
                            }
                        }
                    }
                }
                // Reached only after every row has been added without an exception.
                retour = true;
            }
            catch (Exception ex)
            {
                // Shows the exception text; retour is still false, so the caller closes the
                // window.
                DXMessageBox.Show(ex.Message);
            }
            return retour;
        }
        private void remplir_det()
        {
        }
        /// <summary>
        /// Closes every open journal at the current site that belongs either to the current till or
        /// to a till whose caisseconfigs entry modevalidationvente equals 1. Totals are first
        /// computed in memory for each journal, and nothing is written until every journal has
        /// passed the ticket checks. One transaction then saves the other journals with their own
        /// totals and the current journal with the sum over all journals plus the counted amounts
        /// from recepttejournees.
        /// </summary>
        private void cloturecaisseguichet()
        {
            // Becomes true only after the commit; the finally block prints and closes only in that
            // case.
            var retour = false;
            try
            {
                try
                {
                    // Declining the confirmation returns before any query or change.
                    if (DXMessageBox.Show("Clôture de la caisse ", "Voulez vous cloturer la caisse ?", System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
                    {
                        return;
                    }
                    // Read without tracking; supplies the deduction rate of each gift-cheque type.
                    var typescheques = new List<typechequecadeau>(mycontext.typechequecadeaus.AsNoTracking().ToList());
                    // Disabled so a second click cannot start another close while this one runs;
                    // the outer catch blocks enable it again.
                    btsave.IsEnabled = false;
                    // Collects, without duplicates, the ids of tills whose configuration sets
                    // modevalidationvente to 1.
                    var myindexes = mycontext.caisseconfigs.AsNoTracking().Where(x => x.libelle == "modevalidationvente" && x.value == "1").ToList().Select(x => x.caisseid).Distinct().ToList();
                    // Fetches the open journals of the current site, then keeps in memory those of
                    // the current till and of the configured tills. The entities are untracked, so
                    // the totals assigned to them below stay in memory until the write phase
                    // reloads each row.
                    var mycaisses = mycontext.journalcaisses.AsNoTracking().Where(x => x.siteid == mydbinit.mysite.siteid && x.isclosed == false).ToList().Where(x => x.caisseid == mydbinit.CurrentJournalCaisse.caisseid || myindexes.Any(vv => vv == x.caisseid)).ToList();
                    // Each pass points idcloture at that journal to scope its queries, then fills
                    // the journal object's total fields.
                    foreach (var clotureinfo in mycaisses)
                    {
                        idcloture = clotureinfo.journalcaisseid;
                        var mytickets = (from cc in mycontext.cticketsviews.AsNoTracking().Where(x => x.journalcaisseid == idcloture) select cc).ToList();
                        var myreglements = (from cc in mycontext.creglementsviews.AsNoTracking().Where(x => x.journalcaisseid == idcloture) select cc).ToList();
                        var mydet = (from cc in mycontext.detcticketsviews.Where(x => x.journalcaisseid == idcloture).OrderBy(x=>x.cticketid) select cc).ToList();
                        var mydepenses = (from cc in depense.GetfichesuivedetInfo(mycontext.depenses.AsNoTracking().Where(x => x.journalcaisseid == idcloture)) select cc).ToList();

                        // Tickets whose etatblid is 4 are left out of every total that follows.
                        var mytickets2 = new ObservableCollection<cticketsview>((from cc in mytickets where cc.etatblid != 4 select cc).ToList());
                        // Keeps positive payments plus every mode-8 payment whatever its sign, and
                        // never mode 7. Mode-7 payments are summed separately into totaloffre.
                        var myreglements2 = (from cc in myreglements where ((cc.montant > 0 || cc.modereglementid == 8)) && cc.modereglementid != 7 select cc).ToList();
                        // The same blocking checks as on load run here for each journal. Returning
                        // here writes nothing, because all writes come after this loop, so a
                        // blocking ticket on any linked till cancels the whole close.
                        if (mycalcul.Count((from cc in mytickets2 where cc.etatblid == 2 select cc)) > 0)
                        {
                            DXMessageBox.Show("Information", "Il existe des tickets En attente !! Veuillez les vérifier");
                            return;
                        }
                        if(mycalcul.Count((from cc in mytickets2 where cc.isventecomptoir == true && decimal.Round(cc.acompte, 3) > 0 && decimal.Round(cc.totalttc, 3) > decimal.Round(cc.acompte, 3) select cc)) > 0)
                        {
                            DXMessageBox.Show("Information", "Il existe des  accomptes sur Passager !! Veuillez les vérifier !!");
                            return;
                        }
                        if (mycalcul.Count((from cc in mytickets2 where decimal.Round(cc.netapayer, 3) > 0 && decimal.Round(cc.acompte, 3) == 0 && cc.bloquercredit == true select cc)) > 0)
                        {
                            DXMessageBox.Show("Information", "Il existe des tickets non payés!! Veuillez les vérifier !!");
                            return;
                        }
                        // Non-return tickets. Their discount total is the pre-discount total minus
                        // the final total; for example, totalavremise 1200 and totalttc 1100 give
                        // 100.
                        var remise = (from cc in mytickets2 where cc.retour == false select cc);
                        var remise3 = remise.Sum(x => x.totalavremise) - remise.Sum(x => x.totalttc);
                        var myc2 = from cc in mydepenses where (cc.cticketid.HasValue && cc.journalcaisseid == idcloture && cc.familledepenseid == 10) select cc;
                        var venteacompte2 = from cc in mydepenses where !cc.cticketid.HasValue select cc;
                        // Sum of deposits on tickets whose deposit is below their total after
                        // rounding to three decimals; fully paid tickets add nothing here.
                        var venteacompte = (from cc in mytickets2 where decimal.Round(cc.acompte, 3) < decimal.Round(cc.totalttc, 3) select cc).Sum(x => x.acompte);
                        // Full totalttc of tickets that still owe money, have no deposit and have
                        // bloquercredit false.
                        var credit = (from cc in mytickets2 where decimal.Round(cc.netapayer, 3) > 0 && decimal.Round(cc.acompte, 3) == 0 && cc.bloquercredit == false select cc).Sum(x => x.totalttc);
                        var refdep2 = (from cc in venteacompte2 select cc).Sum(x => x.montant);
                        var depenseticketmontant = (from cc in myc2 select cc).Sum(x => x.montant);
                        // Theoretical receipt: kept payments minus untied expenses minus family-10
                        // ticket expenses. Example: payments 2000, untied expenses 100 and ticket
                        // expenses 30 give 1870.
                        var recetteworkspace = (from cc in myreglements2 where cc.modereglementid != 7 select cc).Sum(x => x.montant) - refdep2 - depenseticketmontant;
                        clotureinfo.datecloture = DateTime.Now;
                        // Each journal starts with montantcloture 0. Only the current journal
                        // later receives a counted amount.
                        clotureinfo.montantcloture = 0;
                        clotureinfo.montanttheorique = recetteworkspace;
                        clotureinfo.isclosed = true;

                        var myfcadeaubons = (from cc in myreglements2 where cc.modereglementid != 7 select cc).ToList();
                        // Per-mode sums over the kept payments: vmontant from montant, vvmontant
                        // from montantav, vecard from montantrecu and vecart from montantecart.
                        var totauxparmode = myfcadeaubons.GroupBy(x => x.modereglementid).Select(x => new { Key = x.Key, vmontant = x.Sum(j => j.montant), vvmontant = x.Sum(j => j.montantav), vecard = x.Sum(j => j.montantrecu), vecart = x.Sum(j => j.montantecart) });
                        // Total of payments flagged iscomplement; it counts toward the deposit
                        // total and is taken out of paid sales.
                        var totalecartoffre = (from cc in myreglements2.Where(x => x.iscomplement == true) select cc).Sum(x => x.montant);

                        // The montantecart total of mode 8. It is added to the gross receipt and
                        // taken out of paid sales.
                        var myvirforet = ((from cc in totauxparmode where cc.Key == 8 select cc).Sum(x => x.vecart));
                        // Paid sales are all kept payments less deposits, complements and the
                        // mode-8 gap. Example: payments 3000, deposits 200, complements 50 and gap
                        // 20 give 2730.
                        clotureinfo.ventereglee = totauxparmode.Sum(x => x.vmontant) - (venteacompte + totalecartoffre + myvirforet);
                        clotureinfo.totalacompteticket = venteacompte + totalecartoffre;
                        clotureinfo.retourticket = (from cc in mytickets2 where cc.retour == true select cc).Sum(x => x.totalttc);

                        // Expenses are split by family: 7 and 12 go to acomptepersonnel, 13 to
                        // totalcommission, and every other family to depensedivers.
                        var myldepdivers = mydepenses.Where(x => x.familledepenseid != 7 && x.familledepenseid != 12 && x.familledepenseid != 13).ToList();
                        clotureinfo.depensedivers = myldepdivers.Sum(x => x.montant);
                        clotureinfo.acomptepersonnel = (from cc in mydepenses where cc.familledepenseid == 7 || cc.familledepenseid == 12 select cc).Sum(x => x.montant);

                        var myldepcommission = mydepenses.Where(x => x.familledepenseid == 13).ToList();
                        clotureinfo.totalcommission = myldepcommission.Sum(x => x.montant);
                        var totalbonconventionx = totauxparmode.Where(x => x.Key == 13).Sum(x => x.vvmontant);
                        // The gross receipt is every kept payment plus the mode-8 gap, and the net
                        // receipt then removes all of the journal's expenses. Example: 3000 + 20 -
                        // 400 = 2620.
                        clotureinfo.recettebrut = totauxparmode.Sum(x => x.vmontant) + myvirforet;
                        clotureinfo.recettenet = totauxparmode.Sum(x => x.vmontant) + myvirforet - (from cc in mydepenses select cc).Sum(x => x.montant);
                        // Counter-sale discount as a percentage of those tickets' pre-discount
                        // total; before 500 and after 450 give (500 - 450) * 100 / 500 = 10. When
                        // that pre-discount total is 0 or less the result is 0, which also keeps
                        // the division away from zero.
                        var totalpassagerx = ((from cc in remise where cc.isventecomptoir == true select cc).Sum(x => x.totalavremise) > 0 ? ((from cc in remise where cc.isventecomptoir == true select cc).Sum(x => x.totalavremise) - (from cc in (from cc in remise where cc.isventecomptoir == true select cc) where cc.isventecomptoir == true select cc).Sum(x => x.totalttc)) * 100 / (from cc in remise where cc.isventecomptoir == true select cc).Sum(x => x.totalavremise) : 0);
                        clotureinfo.premisepassager = totalpassagerx;
                        clotureinfo.vremiseclient = (remise3 - totalpassagerx);
                        clotureinfo.vtotalremise = (remise3);
                        clotureinfo.acomptenewticket = venteacompte;
                        clotureinfo.complementacompte = totalecartoffre;
                        clotureinfo.totalcredit = credit;
                        // Ticket counts come from detail lines, with each cticketid counted once,
                        // so a ticket with five lines counts as one.
                        var grouperdgyyx = mycalcul.Count((from cc in mydet where cc.retour == false select cc.cticketid).Distinct());
                        var myqzerh = mycalcul.Count((from cc in mydet where cc.retour == true select cc.cticketid).Distinct());
                        clotureinfo.nbreticket = grouperdgyyx;
                        clotureinfo.totalqtevente = (from cc in mydet where cc.retour == false select cc.qte).Sum();
                        clotureinfo.nbreretour = myqzerh;
                        // Math.Abs makes returned quantities add up as positive numbers whatever
                        // sign they are stored with.
                        clotureinfo.totalqteretour = (from cc in mydet where cc.retour == true select Math.Abs(cc.qte)).Sum();
                        // Amount still due on tickets that carry a deposit.
                        var totalcreditacompte = (from cc in mytickets2 where decimal.Round(cc.acompte, 3) > 0 && decimal.Round(cc.netapayer, 3) > 0 select cc).Sum(x => x.netapayer);
                        clotureinfo.totalcreditacompte = totalcreditacompte;
                        // Per-mode amounts are picked from the grouping by modereglementid; a mode
                        // with no kept payment sums to 0.
                        var vidspece = totauxparmode.Where(x => x.Key == 1).Sum(x => x.vmontant);
                        var videchque = totauxparmode.Where(x => x.Key == 2).Sum(x => x.vmontant);
                        var bonconv = totauxparmode.Where(x => x.Key == 4).Sum(x => x.vmontant);
                        var totalbonconvention = totauxparmode.Where(x => x.Key == 8).Sum(x => x.vmontant);
                        var totalbonconvention2 = totauxparmode.Where(x => x.Key == 8).Sum(x => x.vecart);
                        var totalvirementcheque = totauxparmode.Where(x => x.Key == 55).Sum(x => x.vmontant);
                        var totalecartchequecadeau = totauxparmode.Where(x => x.Key == 55).Sum(x => x.vecart);
                        var coupon = totauxparmode.Where(x => x.Key == 9).Sum(x => x.vmontant);
                        var virementrestau = totauxparmode.Where(x => x.Key == 13).Sum(x => x.vmontant);
                        // Whatever modes 1, 2, 4, 8, 55 and 13 do not cover. Example: total 5000
                        // less 3000, 800, 600, 200, 100 and 50 leaves 250.
                        var totalregautre = totauxparmode.Sum(x => x.vmontant) - vidspece - videchque - bonconv - totalbonconvention - totalvirementcheque - virementrestau;
                        clotureinfo.totalespece = vidspece;
                        clotureinfo.totaldepense = (from cc in mydepenses select cc).Sum(x => x.montant);
                        clotureinfo.totalespecenet = vidspece - (from cc in mydepenses select cc).Sum(x => x.montant);
                        clotureinfo.totalcheque = videchque;
                        clotureinfo.totaltkresto = totalvirementcheque;
                        clotureinfo.totaltpe = bonconv;
                        // The stored convention total includes the mode-8 gap, which is also kept
                        // on its own in totalecartbonconvention.
                        clotureinfo.totalbonconvention = totalbonconvention + totalbonconvention2;
                        clotureinfo.totalregavoir = coupon;
                        clotureinfo.totalregautre = totalregautre;
                        clotureinfo.totalecartbonconvention = totalbonconvention2;
                        clotureinfo.totalecartchequecadeau = totalecartchequecadeau;
                        clotureinfo.totalecart = totalbonconvention2 + totalecartchequecadeau;
                        // Mode-7 amounts are read from the unfiltered payments, so they count
                        // whatever the sign of montant.
                        clotureinfo.totaloffre = (from cc in myreglements where cc.modereglementid == 7 select cc).Sum(x => x.montant);
                        // totalcoupon takes the montantav sum of mode 13.
                        clotureinfo.totalcoupon = totalbonconventionx;
                    }
                    // Writes go through a fresh context in one explicit transaction. If any
                    // SaveChanges throws, the rollback undoes every journal already saved in it.
                    using (var db = new departmentContext())
                    {
                        try
                        {
                            db.Database.BeginTransaction();
                            foreach (var clotureinfo0 in mycaisses)
                            {
                                // Journals of other tills are written with their own totals. The
                                // current till is skipped here because its row receives the summed
                                // figures below.
                                if (clotureinfo0.caisseid != mydbinit.CurrentJournalCaisse.caisseid)
                                {
                                    // Reloads the row in the write context, then copies each
                                    // computed field onto it.
                                    var dbjournal = db.journalcaisses.Where(x => x.journalcaisseid == clotureinfo0.journalcaisseid).FirstOrDefault();
                                    dbjournal.datecloture = clotureinfo0.datecloture;
                                    dbjournal.montantcloture = clotureinfo0.montantcloture;
                                    dbjournal.montanttheorique = clotureinfo0.montanttheorique;
                                    dbjournal.ventereglee = clotureinfo0.ventereglee;
                                    dbjournal.totalacompteticket = clotureinfo0.totalacompteticket;
                                    dbjournal.retourticket = clotureinfo0.retourticket;
                                    dbjournal.depensedivers = clotureinfo0.depensedivers;
                                    dbjournal.acomptepersonnel = clotureinfo0.acomptepersonnel;
                                    dbjournal.recettebrut = clotureinfo0.recettebrut;
                                    dbjournal.recettenet = clotureinfo0.recettenet;
                                    dbjournal.recettephysique = clotureinfo0.recettephysique;
                                    dbjournal.ecart = clotureinfo0.ecart;
                                    dbjournal.premisepassager = clotureinfo0.premisepassager;
                                    dbjournal.premisefidelite = clotureinfo0.premisefidelite;
                                    dbjournal.vtotalremise = clotureinfo0.vtotalremise;
                                    dbjournal.vremisepassager = clotureinfo0.vremisepassager;
                                    dbjournal.vremisefidelite = clotureinfo0.vremisefidelite;
                                    dbjournal.acomptenewticket = clotureinfo0.acomptenewticket;
                                    dbjournal.complementacompte = clotureinfo0.complementacompte;
                                    dbjournal.totalcredit = clotureinfo0.totalcredit;
                                    dbjournal.nbreticket = clotureinfo0.nbreticket;
                                    dbjournal.totalqtevente = clotureinfo0.totalqtevente;
                                    dbjournal.nbreretour = clotureinfo0.nbreretour;
                                    dbjournal.totalqteretour = clotureinfo0.totalqteretour;
                                    dbjournal.nbretransfertenv = clotureinfo0.nbretransfertenv;
                                    dbjournal.nbretransfertrecu = clotureinfo0.nbretransfertrecu;
                                    dbjournal.totalqtetransfertrecu = clotureinfo0.totalqtetransfertrecu;
                                    dbjournal.totalespece = clotureinfo0.totalespece;
                                    dbjournal.totalcheque = clotureinfo0.totalcheque;
                                    dbjournal.totaltpe = clotureinfo0.totaltpe;
                                    dbjournal.totalbonconvention = clotureinfo0.totalbonconvention;
                                    dbjournal.totalcontrebon = clotureinfo0.totalcontrebon;
                                    dbjournal.totaltkresto = clotureinfo0.totaltkresto;
                                    dbjournal.totalregavoir = clotureinfo0.totalregavoir;
                                    dbjournal.totalregautre = clotureinfo0.totalregautre;
                                    dbjournal.totalqtetransfertenv = clotureinfo0.totalqtetransfertenv;
                                    dbjournal.vremiseclient = clotureinfo0.vremiseclient;
                                    dbjournal.totalcreditacompte = clotureinfo0.totalcreditacompte;
                                    dbjournal.totalespecenet = clotureinfo0.totalespecenet;
                                    dbjournal.totaldepense = clotureinfo0.totaldepense;
                                    dbjournal.totalcommission = clotureinfo0.totalcommission;
                                    dbjournal.totalespecephys = clotureinfo0.totalespecephys;
                                    dbjournal.totalchequephys = clotureinfo0.totalchequephys;
                                    dbjournal.totaltpephys = clotureinfo0.totaltpephys;
                                    dbjournal.totalbonconventionphys = clotureinfo0.totalbonconventionphys;
                                    dbjournal.totalcontrebonphys = clotureinfo0.totalcontrebonphys;
                                    dbjournal.totaltkrestophys = clotureinfo0.totaltkrestophys;
                                    dbjournal.totalregavoirphys = clotureinfo0.totalregavoirphys;
                                    dbjournal.totalregautrephys = clotureinfo0.totalregautrephys;
                                    dbjournal.totalecartbonconvention = clotureinfo0.totalecartbonconvention;
                                    dbjournal.totalecartchequecadeau = clotureinfo0.totalecartchequecadeau;
                                    dbjournal.totalecart = clotureinfo0.totalecart;
                                    dbjournal.totalcoupon = clotureinfo0.totalcoupon;
                                    dbjournal.totaloffre = clotureinfo0.totaloffre;
                                    dbjournal.isclosed = true;
                                    // Attaching and marking the entry Modified makes SaveChanges
                                    // update every column of the row.
                                    db.journalcaisses.Attach(dbjournal);
                                    db.Entry(dbjournal).State = EntityState.Modified;
                                    // Saved once per journal, still inside the open transaction.
                                    db.SaveChanges();
                                }
                            }

                            // cloture de la caisse en cours avec le cumul des caisses
                            var clotureinfo = mycaisses.FirstOrDefault(x => x.journalcaisseid == myjournee.journalcaisseid) ?? myjournee;
                            // After the loop, idcloture points at the last journal processed. It
                            // is reset here because the print after the commit reads it.
                            idcloture = myjournee.journalcaisseid;
                            // clotureinfo is the current journal's in-memory object when that
                            // journal was among mycaisses, and otherwise myjournee.
                            var dbjournalcourant = db.journalcaisses.Where(x => x.journalcaisseid == clotureinfo.journalcaisseid).FirstOrDefault();
                            dbjournalcourant.datecloture = clotureinfo.datecloture;
                            // Overwritten further down by the counted receipt after deductions.
                            dbjournalcourant.montantcloture = clotureinfo.montantcloture;
                            // Each total of the current journal becomes the sum over every closed
                            // journal, itself included. Example: theoretical receipts 1870 and 900
                            // give 2770.
                            dbjournalcourant.montanttheorique = mycaisses.Sum(x => x.montanttheorique);
                            dbjournalcourant.ventereglee = mycaisses.Sum(x => x.ventereglee);
                            dbjournalcourant.totalacompteticket = mycaisses.Sum(x => x.totalacompteticket);
                            dbjournalcourant.retourticket = mycaisses.Sum(x => x.retourticket);
                            dbjournalcourant.depensedivers = mycaisses.Sum(x => x.depensedivers);
                            dbjournalcourant.acomptepersonnel = mycaisses.Sum(x => x.acomptepersonnel);
                            dbjournalcourant.recettebrut = mycaisses.Sum(x => x.recettebrut);
                            dbjournalcourant.recettenet = mycaisses.Sum(x => x.recettenet);
                            dbjournalcourant.premisepassager = mycaisses.Sum(x => x.premisepassager);
                            dbjournalcourant.premisefidelite = mycaisses.Sum(x => x.premisefidelite);
                            dbjournalcourant.vtotalremise = mycaisses.Sum(x => x.vtotalremise);
                            dbjournalcourant.vremisepassager = mycaisses.Sum(x => x.vremisepassager);
                            dbjournalcourant.vremisefidelite = mycaisses.Sum(x => x.vremisefidelite);
                            dbjournalcourant.acomptenewticket = mycaisses.Sum(x => x.acomptenewticket);
                            dbjournalcourant.complementacompte = mycaisses.Sum(x => x.complementacompte);
                            dbjournalcourant.totalcredit = mycaisses.Sum(x => x.totalcredit);
                            dbjournalcourant.nbreticket = mycaisses.Sum(x => x.nbreticket);
                            dbjournalcourant.totalqtevente = mycaisses.Sum(x => x.totalqtevente);
                            dbjournalcourant.nbreretour = mycaisses.Sum(x => x.nbreretour);
                            dbjournalcourant.totalqteretour = mycaisses.Sum(x => x.totalqteretour);
                            dbjournalcourant.nbretransfertenv = mycaisses.Sum(x => x.nbretransfertenv);
                            dbjournalcourant.nbretransfertrecu = mycaisses.Sum(x => x.nbretransfertrecu);
                            dbjournalcourant.totalqtetransfertrecu = mycaisses.Sum(x => x.totalqtetransfertrecu);
                            dbjournalcourant.totalespece = mycaisses.Sum(x => x.totalespece);
                            dbjournalcourant.totalcheque = mycaisses.Sum(x => x.totalcheque);
                            dbjournalcourant.totaltpe = mycaisses.Sum(x => x.totaltpe);
                            dbjournalcourant.totalbonconvention = mycaisses.Sum(x => x.totalbonconvention);
                            dbjournalcourant.totalcontrebon = mycaisses.Sum(x => x.totalcontrebon);
                            dbjournalcourant.totaltkresto = mycaisses.Sum(x => x.totaltkresto);
                            dbjournalcourant.totalregavoir = mycaisses.Sum(x => x.totalregavoir);
                            dbjournalcourant.totalregautre = mycaisses.Sum(x => x.totalregautre);
                            dbjournalcourant.totalqtetransfertenv = mycaisses.Sum(x => x.totalqtetransfertenv);
                            dbjournalcourant.vremiseclient = mycaisses.Sum(x => x.vremiseclient);
                            dbjournalcourant.totalcreditacompte = mycaisses.Sum(x => x.totalcreditacompte);
                            dbjournalcourant.totalespecenet = mycaisses.Sum(x => x.totalespecenet);
                            dbjournalcourant.totaldepense = mycaisses.Sum(x => x.totaldepense);
                            dbjournalcourant.totalcommission = mycaisses.Sum(x => x.totalcommission);
                            // Each counted amount comes from the first recepttejournees row with
                            // the matching mode id, or 0 when the mode has no row.
                            clotureinfo.totalespecephys = recepttejournees.Where(x => x.id == 1).FirstOrDefault() != null ? recepttejournees.Where(x => x.id == 1).FirstOrDefault().totalcompte : 0;
                            clotureinfo.totalchequephys = recepttejournees.Where(x => x.id == 2).FirstOrDefault() != null ? recepttejournees.Where(x => x.id == 2).FirstOrDefault().totalcompte : 0;
                            clotureinfo.totaltpephys = recepttejournees.Where(x => x.id == 4).FirstOrDefault() != null ? recepttejournees.Where(x => x.id == 4).FirstOrDefault().totalcompte : 0;
                            clotureinfo.totalbonconventionphys = recepttejournees.Where(x => x.id == 8).FirstOrDefault() != null ? recepttejournees.Where(x => x.id == 8).FirstOrDefault().totalcompte : 0;
                            clotureinfo.totalregavoirphys = recepttejournees.Where(x => x.id == 9).FirstOrDefault() != null ? recepttejournees.Where(x => x.id == 9).FirstOrDefault().totalcompte : 0;
                            // Counted total over every gift-cheque row, one row per cheque type;
                            // it is 0 when there are none.
                            var totaltkrestocompte = recepttejournees.Where(x => x.id == 55).FirstOrDefault() != null ? recepttejournees.Where(x => x.id == 55).Sum(x => x.totalcompte) : 0;
                            //calcul depenses tickets
                            var totaldeduction = 0m;
                            // Runs once for each mode-55 row in recepttejournees.
                            foreach (var rr in recepttejournees.Where(x => x.id == 55).ToList())
                            {
                                var montantcompte = recepttejournees.Where(x => x.id == 55 && x.id2 == rr.id2).FirstOrDefault().totalcompte;
                                var typecheque = typescheques.FirstOrDefault(x => x.typechequecadeauid == rr.id2);
                                var tauxdeduction = typecheque != null ? typecheque.tauxdeduction : 0;
                                // Each gift-cheque type loses its deduction rate as a percentage
                                // of the counted amount. For example, 200 counted at a rate of 5
                                // deducts 200 / 100 * 5 = 10. A type not found in typescheques deducts
                                // nothing.
                                totaldeduction += montantcompte / 100 * tauxdeduction;
                            }
                            // The counted receipt sums every row except the opening float, whose
                            // id is 0.
                            var recettephysique = recepttejournees.Where(x => x.id > 0).Sum(x => x.totalcompte);
                            // Deductions come off the counted receipt. Example: counted rows 1500
                            // and 300 with a deduction of 15 give 1785.
                            recettephysique = recettephysique - totaldeduction;
                            dbjournalcourant.montantcloture = recettephysique;
                            dbjournalcourant.recettephysique = recettephysique;
                            // The gap compares the counted receipt with the summed net receipt; a
                            // negative value means less was counted than expected.
                            dbjournalcourant.ecart = recettephysique - dbjournalcourant.recettenet;
                            // Counted gift cheques net of their deductions, e.g. 300 - 15 = 285.
                            clotureinfo.totaltkrestophys = totaltkrestocompte - totaldeduction;
                            // Counted rows other than ids 0, 1, 2, 4, 8 and 55.
                            clotureinfo.totalregautrephys = (from cc in recepttejournees where cc.id != 0 && cc.id != 1 && cc.id != 2 && cc.id != 4 && cc.id != 8 && cc.id != 55 select cc).Sum(x => x.totalcompte);
                            dbjournalcourant.totalespecephys = clotureinfo.totalespecephys;
                            dbjournalcourant.totalchequephys = clotureinfo.totalchequephys;
                            dbjournalcourant.totaltpephys = clotureinfo.totaltpephys;
                            dbjournalcourant.totalbonconventionphys = clotureinfo.totalbonconventionphys;
                            dbjournalcourant.totalcontrebonphys = clotureinfo.totalcontrebonphys;
                            dbjournalcourant.totaltkrestophys = clotureinfo.totaltkrestophys;
                            dbjournalcourant.totalregavoirphys = clotureinfo.totalregavoirphys;
                            dbjournalcourant.totalregautrephys = clotureinfo.totalregautrephys;
                            dbjournalcourant.totalecartbonconvention = clotureinfo.totalecartbonconvention;
                            dbjournalcourant.totalecartchequecadeau = clotureinfo.totalecartchequecadeau;
                            dbjournalcourant.totalecart = clotureinfo.totalecart;
                            dbjournalcourant.totalcoupon = clotureinfo.totalcoupon;
                            dbjournalcourant.totaloffre = clotureinfo.totaloffre;
                            dbjournalcourant.isclosed = true;
                            db.journalcaisses.Attach(dbjournalcourant);
                            db.Entry(dbjournalcourant).State = EntityState.Modified;
                            // The current journal is saved last, and the commit then makes every
                            // journal's close take effect together.
                            db.SaveChanges();
                            db.Database.CommitTransaction();
                            retour = true;
                        }
                        catch (Exception ex)
                        {
                            // The rollback undoes the rows already saved in this transaction.
                            // retour stays false, so the finally block neither prints nor closes.
                            db.Database.RollbackTransaction();
                            DXMessageBox.Show("Erreur cloture ", ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    DXMessageBox.Show("error", ex.Message);
                    btsave.IsEnabled = true;
                }
            }
            catch (Exception oe)
            {
                DXMessageBox.Show(oe.Message, "Error");
                btsave.IsEnabled = true;
            }
            finally
            {
                // Printing and closing happen only after a committed close. A print failure is
                // reported, but the window still closes.
                if (retour)
                {
                    try
                    {
                        mycalcul.printjournalcaisse(idcloture, true);
                    }
                    catch (Exception ex)
                    {
                        DXMessageBox.Show(ex.Message, "Error");
                    }
                    this.Close();
                }
            }
        }
        /// <summary>
        /// Save button handler. In mode 2 it delegates to cloturecaisseguichet; otherwise it closes
        /// only the current journal. It computes the same figures as the multi-journal path, but
        /// for idcloture alone and directly on myjournee, adding the counted amounts from
        /// recepttejournees. It then writes that one row in a transaction, and prints and closes
        /// once the commit succeeds.
        /// </summary>
        private void btsave_Click(object sender, RoutedEventArgs e)
        {
            var retour = false;
            try
            {
                try
                {
                    // Returns after delegating, so the single-journal code below never runs in
                    // mode 2; cloturecaisseguichet asks for its own confirmation.
                    if (mydbinit.modevalidationvente == 2)
                    {
                        cloturecaisseguichet();
                        return;
                    }
                    if (DXMessageBox.Show("Clôture de la caisse ", "Voulez vous cloturer la caisse ?", System.Windows.MessageBoxButton.YesNo, MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
                    {
                        return;
                    }
                    // Loaded through the tracked context, unlike the untracked reads below;
                    // supplies the deduction rates.
                    var typescheques = new List<typechequecadeau>(mycontext.typechequecadeaus.ToList());
                    btsave.IsEnabled = false;
                    // The journal's data is reloaded here, so tickets added since the window
                    // opened are checked and counted too.
                    var mytickets = (from cc in mycontext.cticketsviews.AsNoTracking().Where(x => x.journalcaisseid == idcloture) select cc).ToList();
                    var myreglements = (from cc in mycontext.creglementsviews.AsNoTracking().Where(x => x.journalcaisseid == idcloture) select cc).ToList();
                    var mydet = (from cc in mycontext.detcticketsviews.Where(x => x.journalcaisseid == idcloture).OrderBy(x=>x.cticketid) select cc).ToList();
                    var mydepenses = (from cc in depense.GetfichesuivedetInfo(mycontext.depenses.AsNoTracking().Where(x => x.journalcaisseid == idcloture)) select cc).ToList();

                    var mytickets2 = new ObservableCollection<cticketsview>((from cc in mytickets where cc.etatblid != 4 select cc).ToList());
                    var myreglements2 = (from cc in myreglements where ((cc.montant > 0 || cc.modereglementid == 8)) && cc.modereglementid != 7 select cc).ToList();
                    // The same blocking checks as on load run again on the fresh data; returning
                    // here writes nothing.
                    if (mycalcul.Count((from cc in mytickets2 where cc.etatblid == 2 select cc)) > 0)
                    {
                        DXMessageBox.Show("Information", "Il existe des tickets En attente !! Veuillez les vérifier");
                        return;
                    }
                    if(mycalcul.Count((from cc in mytickets2 where cc.isventecomptoir == true && decimal.Round(cc.acompte, 3) > 0 && decimal.Round(cc.totalttc, 3) > decimal.Round(cc.acompte, 3) select cc)) > 0)
                    {
                        DXMessageBox.Show("Information", "Il existe des  accomptes sur Passager !! Veuillez les vérifier !!");
                        return;
                    }
                    if (mycalcul.Count((from cc in mytickets2 where decimal.Round(cc.netapayer, 3) > 0 && decimal.Round(cc.acompte, 3) == 0 && cc.bloquercredit == true select cc)) > 0)
                    {
                        DXMessageBox.Show("Information", "Il existe des tickets non payés!! Veuillez les vérifier !!");
                        return;
                    }
                    var remise = (from cc in mytickets2 where cc.retour == false select cc);
                    var remise3 = remise.Sum(x => x.totalavremise) - remise.Sum(x => x.totalttc);
                    // Ticket expenses are filtered on myjournee's id, from which the constructor
                    // also set idcloture.
                    var myc2 = from cc in mydepenses where (cc.cticketid.HasValue && cc.journalcaisseid == myjournee.journalcaisseid && cc.familledepenseid == 10) select cc;
                    var venteacompte2 = from cc in mydepenses where !cc.cticketid.HasValue select cc;
                    var venteacompte = (from cc in mytickets2 where decimal.Round(cc.acompte, 3) < decimal.Round(cc.totalttc, 3) select cc).Sum(x => x.acompte);
                    var credit = (from cc in mytickets2 where decimal.Round(cc.netapayer, 3) > 0 && decimal.Round(cc.acompte, 3) == 0 && cc.bloquercredit == false select cc).Sum(x => x.totalttc);
                    var refdep2 = (from cc in venteacompte2 select cc).Sum(x => x.montant);
                    var depenseticketmontant = (from cc in myc2 select cc).Sum(x => x.montant);
                    var recetteworkspace = (from cc in myreglements2 where cc.modereglementid != 7 select cc).Sum(x => x.montant) - refdep2 - depenseticketmontant;
                    // Counted receipt before deductions. It is assigned to montantcloture now and
                    // replaced once the deductions are subtracted.
                    var recettephysique = recepttejournees.Where(x => x.id > 0).Sum(x => x.totalcompte);
                    // clotureinfo is myjournee itself, so every assignment below also changes the
                    // window's journal object.
                    var clotureinfo = myjournee;
                    clotureinfo.datecloture = DateTime.Now;
                    clotureinfo.montantcloture = recettephysique;
                    clotureinfo.montanttheorique = recetteworkspace;
                    clotureinfo.isclosed = true;

                    var myfcadeaubons = (from cc in myreglements2 where cc.modereglementid != 7 select cc).ToList();
                    var totauxparmode = myfcadeaubons.GroupBy(x => x.modereglementid).Select(x => new { Key = x.Key, vmontant = x.Sum(j => j.montant), vvmontant = x.Sum(j => j.montantav), vecard = x.Sum(j => j.montantrecu), vecart = x.Sum(j => j.montantecart) });
                    var totalecartoffre = (from cc in myreglements2.Where(x => x.iscomplement == true) select cc).Sum(x => x.montant);

                    var myvirforet = ((from cc in totauxparmode where cc.Key == 8 select cc).Sum(x => x.vecart));
                    clotureinfo.ventereglee = totauxparmode.Sum(x => x.vmontant) - (venteacompte + totalecartoffre + myvirforet);
                    clotureinfo.totalacompteticket = venteacompte + totalecartoffre;
                    clotureinfo.retourticket = (from cc in mytickets2 where cc.retour == true select cc).Sum(x => x.totalttc);
                    var myldepdivers = mydepenses.Where(x => x.familledepenseid != 7 && x.familledepenseid != 12 && x.familledepenseid != 13).ToList();
                    clotureinfo.depensedivers = myldepdivers.Sum(x => x.montant);
                    clotureinfo.acomptepersonnel = (from cc in mydepenses where cc.familledepenseid == 7 || cc.familledepenseid == 12 select cc).Sum(x => x.montant);

                    var myldepcommission = mydepenses.Where(x => x.familledepenseid == 13).ToList();
                    clotureinfo.totalcommission = myldepcommission.Sum(x => x.montant);
                    var totallabcredit = totauxparmode.Where(x => x.Key == 13).Sum(x => x.vvmontant);
                    clotureinfo.recettebrut = totauxparmode.Sum(x => x.vmontant) + myvirforet;
                    clotureinfo.recettenet = totauxparmode.Sum(x => x.vmontant) + myvirforet - (from cc in mydepenses select cc).Sum(x => x.montant);
                    var totaltkrestocompte = recepttejournees.Where(x => x.id == 55).FirstOrDefault() != null ? recepttejournees.Where(x => x.id == 55).Sum(x => x.totalcompte) : 0;
                    //calcul depenses tickets
                    var totaldeduction = 0m;
                    // Applies the same per-type percentage deduction as the multi-journal path; a
                    // cheque type missing from typescheques uses rate 0.
                    foreach (var rr in recepttejournees.Where(x => x.id == 55).ToList())
                    {
                        var montantcompte = recepttejournees.Where(x => x.id == 55 && x.id2 == rr.id2).FirstOrDefault().totalcompte;
                        var typecheque = typescheques.FirstOrDefault(x => x.typechequecadeauid == rr.id2);
                        var tauxdeduction = typecheque != null ? typecheque.tauxdeduction : 0;
                        totaldeduction += montantcompte / 100 * tauxdeduction;
                    }
                    recettephysique = recettephysique - totaldeduction;
                    clotureinfo.montantcloture = recettephysique;
                    clotureinfo.recettephysique = recettephysique;
                    // Gap of counted minus net receipt; for example, counted 1785 against net 1800
                    // gives -15.
                    clotureinfo.ecart = recettephysique - clotureinfo.recettenet;
                    // Applies the same percentage formula as the multi-journal path to this
                    // journal's counter-sale tickets.
                    var totalpassagerx = ((from cc in remise where cc.isventecomptoir == true select cc).Sum(x => x.totalavremise) > 0 ? ((from cc in remise where cc.isventecomptoir == true select cc).Sum(x => x.totalavremise) - (from cc in (from cc in remise where cc.isventecomptoir == true select cc) where cc.isventecomptoir == true select cc).Sum(x => x.totalttc)) * 100 / (from cc in remise where cc.isventecomptoir == true select cc).Sum(x => x.totalavremise) : 0);
                    clotureinfo.premisepassager = totalpassagerx;
                    clotureinfo.vremiseclient = (remise3 - totalpassagerx);
                    clotureinfo.vtotalremise = (remise3);
                    clotureinfo.acomptenewticket = venteacompte;
                    clotureinfo.complementacompte = totalecartoffre;
                    clotureinfo.totalcredit = credit;
                    var grouperdgyyx = mycalcul.Count((from cc in mydet where cc.retour == false select cc.cticketid).Distinct());
                    var myqzerh = mycalcul.Count((from cc in mydet where cc.retour == true select cc.cticketid).Distinct());
                    clotureinfo.nbreticket = grouperdgyyx;
                    clotureinfo.totalqtevente = (from cc in mydet where cc.retour == false select cc.qte).Sum();
                    clotureinfo.nbreretour = myqzerh;
                    clotureinfo.totalqteretour = (from cc in mydet where cc.retour == true select Math.Abs(cc.qte)).Sum();
                    var totalcreditacompte = (from cc in mytickets2 where decimal.Round(cc.acompte, 3) > 0 && decimal.Round(cc.netapayer, 3) > 0 select cc).Sum(x => x.netapayer);
                    clotureinfo.totalcreditacompte = totalcreditacompte;
                    var vidspece = totauxparmode.Where(x => x.Key == 1).Sum(x => x.vmontant);
                    var videchque = totauxparmode.Where(x => x.Key == 2).Sum(x => x.vmontant);

                    var bonconv = totauxparmode.Where(x => x.Key == 4).Sum(x => x.vmontant);
                    var totalbonconvention = totauxparmode.Where(x => x.Key == 8).Sum(x => x.vmontant);
                    var totalbonconvention2 = totauxparmode.Where(x => x.Key == 8).Sum(x => x.vecart);
                    var totalvirementcheque = totauxparmode.Where(x => x.Key == 55).Sum(x => x.vmontant);
                    var totalecartchequecadeau = totauxparmode.Where(x => x.Key == 55).Sum(x => x.vecart);
                    var coupon = totauxparmode.Where(x => x.Key == 9).Sum(x => x.vmontant);
                    var virementrestau = totauxparmode.Where(x => x.Key == 13).Sum(x => x.vmontant);
                    var totalregautre = totauxparmode.Sum(x => x.vmontant) - vidspece - videchque - bonconv - totalbonconvention - totalvirementcheque - virementrestau;
                    clotureinfo.totalespece = vidspece;
                    clotureinfo.totaldepense = (from cc in mydepenses select cc).Sum(x => x.montant);
                    clotureinfo.totalespecenet = vidspece - (from cc in mydepenses select cc).Sum(x => x.montant);
                    clotureinfo.totalcheque = videchque;
                    clotureinfo.totaltkresto = totalvirementcheque;
                    clotureinfo.totaltpe = bonconv;
                    clotureinfo.totalbonconvention = totalbonconvention + totalbonconvention2;
                    clotureinfo.totalregavoir = coupon;
                    clotureinfo.totalregautre = totalregautre;
                    clotureinfo.totalecartbonconvention = totalbonconvention2;
                    clotureinfo.totalecartchequecadeau = totalecartchequecadeau;
                    clotureinfo.totalecart = totalbonconvention2 + totalecartchequecadeau;
                    clotureinfo.totaloffre = (from cc in myreglements where cc.modereglementid == 7 select cc).Sum(x => x.montant);
                    clotureinfo.totalespecephys = recepttejournees.Where(x => x.id == 1).FirstOrDefault() != null ? recepttejournees.Where(x => x.id == 1).FirstOrDefault().totalcompte : 0;
                    clotureinfo.totalchequephys = recepttejournees.Where(x => x.id == 2).FirstOrDefault() != null ? recepttejournees.Where(x => x.id == 2).FirstOrDefault().totalcompte : 0;
                    clotureinfo.totaltpephys = recepttejournees.Where(x => x.id == 4).FirstOrDefault() != null ? recepttejournees.Where(x => x.id == 4).FirstOrDefault().totalcompte : 0;
                    clotureinfo.totalbonconventionphys = recepttejournees.Where(x => x.id == 8).FirstOrDefault() != null ? recepttejournees.Where(x => x.id == 8).FirstOrDefault().totalcompte : 0;
                    clotureinfo.totalregavoirphys = recepttejournees.Where(x => x.id == 9).FirstOrDefault() != null ? recepttejournees.Where(x => x.id == 9).FirstOrDefault().totalcompte : 0;
                    clotureinfo.totaltkrestophys = totaltkrestocompte - totaldeduction;
                    clotureinfo.totalregautrephys = (from cc in recepttejournees where cc.id != 0 && cc.id != 1 && cc.id != 2 && cc.id != 4 && cc.id != 8 && cc.id != 55 select cc).Sum(x => x.totalcompte);
                    // totalcoupon takes the montantav sum of mode 13, as in the multi-journal
                    // path.
                    clotureinfo.totalcoupon = totallabcredit;
                    // One row in one transaction: the row is reloaded in a fresh context, every
                    // computed field is copied onto it, and the save is committed.
                    using (var db = new departmentContext())
                    {
                        try
                        {
                            db.Database.BeginTransaction();
                            var dbjournal = db.journalcaisses.Where(x => x.journalcaisseid == clotureinfo.journalcaisseid).FirstOrDefault();
                            dbjournal.datecloture = clotureinfo.datecloture;
                            dbjournal.montantcloture = clotureinfo.montantcloture;
                            dbjournal.montanttheorique = clotureinfo.montanttheorique;
                            dbjournal.ventereglee = clotureinfo.ventereglee;
                            dbjournal.totalacompteticket = clotureinfo.totalacompteticket;
                            dbjournal.retourticket = clotureinfo.retourticket;
                            dbjournal.depensedivers = clotureinfo.depensedivers;
                            dbjournal.acomptepersonnel = clotureinfo.acomptepersonnel;
                            dbjournal.recettebrut = clotureinfo.recettebrut;
                            dbjournal.recettenet = clotureinfo.recettenet;
                            dbjournal.recettephysique = clotureinfo.recettephysique;
                            dbjournal.ecart = clotureinfo.ecart;
                            dbjournal.premisepassager = clotureinfo.premisepassager;
                            dbjournal.premisefidelite = clotureinfo.premisefidelite;
                            dbjournal.vtotalremise = clotureinfo.vtotalremise;
                            dbjournal.vremisepassager = clotureinfo.vremisepassager;
                            dbjournal.vremisefidelite = clotureinfo.vremisefidelite;
                            dbjournal.acomptenewticket = clotureinfo.acomptenewticket;
                            dbjournal.complementacompte = clotureinfo.complementacompte;
                            dbjournal.totalcredit = clotureinfo.totalcredit;
                            dbjournal.nbreticket = clotureinfo.nbreticket;
                            dbjournal.totalqtevente = clotureinfo.totalqtevente;
                            dbjournal.nbreretour = clotureinfo.nbreretour;
                            dbjournal.totalqteretour = clotureinfo.totalqteretour;
                            dbjournal.nbretransfertenv = clotureinfo.nbretransfertenv;
                            dbjournal.nbretransfertrecu = clotureinfo.nbretransfertrecu;
                            dbjournal.totalqtetransfertrecu = clotureinfo.totalqtetransfertrecu;
                            dbjournal.totalespece = clotureinfo.totalespece;
                            dbjournal.totalcheque = clotureinfo.totalcheque;
                            dbjournal.totaltpe = clotureinfo.totaltpe;
                            dbjournal.totalbonconvention = clotureinfo.totalbonconvention;
                            dbjournal.totalcontrebon = clotureinfo.totalcontrebon;
                            dbjournal.totaltkresto = clotureinfo.totaltkresto;
                            dbjournal.totalregavoir = clotureinfo.totalregavoir;
                            dbjournal.totalregautre = clotureinfo.totalregautre;
                            dbjournal.totalqtetransfertenv = clotureinfo.totalqtetransfertenv;
                            dbjournal.vremiseclient = clotureinfo.vremiseclient;
                            dbjournal.totalcreditacompte = clotureinfo.totalcreditacompte;
                            dbjournal.totalespecenet = clotureinfo.totalespecenet;
                            dbjournal.totaldepense = clotureinfo.totaldepense;
                            dbjournal.totalcommission = clotureinfo.totalcommission;
                            dbjournal.totalespecephys = clotureinfo.totalespecephys;
                            dbjournal.totalchequephys = clotureinfo.totalchequephys;
                            dbjournal.totaltpephys = clotureinfo.totaltpephys;
                            dbjournal.totalbonconventionphys = clotureinfo.totalbonconventionphys;
                            dbjournal.totalcontrebonphys = clotureinfo.totalcontrebonphys;
                            dbjournal.totaltkrestophys = clotureinfo.totaltkrestophys;
                            dbjournal.totalregavoirphys = clotureinfo.totalregavoirphys;
                            dbjournal.totalregautrephys = clotureinfo.totalregautrephys;
                            dbjournal.totalecartbonconvention = clotureinfo.totalecartbonconvention;
                            dbjournal.totalecartchequecadeau = clotureinfo.totalecartchequecadeau;
                            dbjournal.totalecart = clotureinfo.totalecart;
                            dbjournal.totalcoupon = clotureinfo.totalcoupon;
                            dbjournal.totaloffre = clotureinfo.totaloffre;
                            dbjournal.isclosed = true;
                            db.journalcaisses.Attach(dbjournal);
                            db.Entry(dbjournal).State = EntityState.Modified;
                            db.SaveChanges();
                            db.Database.CommitTransaction();
                            retour = true;
                        }
                        catch (Exception ex)
                        {
                            // The rollback discards the update. retour stays false, so the window
                            // neither prints nor closes.
                            db.Database.RollbackTransaction();
                            DXMessageBox.Show("Erreur cloture ", ex.Message);
                        }
                    }
                }
                catch (Exception ex)
                {
                    DXMessageBox.Show("error", ex.Message);
                    btsave.IsEnabled = true;
                }
            }
            catch (Exception oe)
            {
                DXMessageBox.Show(oe.Message, "Error");
                btsave.IsEnabled = true;
            }
            finally
            {
                // Printing and closing happen only after the commit; a print failure is reported,
                // but the window still closes.
                if (retour)
                {
                    try { mycalcul.printjournalcaisse(idcloture, true); }
                    catch (Exception ex)
                    {
                        DXMessageBox.Show(ex.Message, "Error");
                    }
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Closes with DialogResult false. WPF accepts a DialogResult only on a window opened with
        /// ShowDialog.
        /// </summary>
        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// The window binds to this list. The setter raises PropertyChanged only when a different
        /// list is assigned, not when rows are added to the current one.
        /// </summary>
        public List<recepttejournee> recepttejournees { get => _recepttejournees; set { if (_recepttejournees != value) { _recepttejournees = value; RaisePropertyChanged("recepttejournees"); } } }

        private void TableViewdet_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
            try
            {
            }
            catch (Exception ex)
            {

            }
        }


        /// <summary>
        /// initdetcloture runs here, once the window has loaded. When it returns false, the window
        /// closes at once.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!initdetcloture())
                {
                    this.Close();
                    return;
                }
            }
            catch (Exception)
            {
                return;
            }
        }
    }
}
