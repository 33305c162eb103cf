/*
 * Recalculates the stored totals of cash journals from ticket, expense and payment views, turns a
 * client's loyalty points into a purchase voucher, and builds report sources for printing
 * vouchers, credit notes and journals. Reads go through the shared static mycontext.
 * PrintMybonachatliste and GetJournalInfoToPrint replace that context with a fresh
 * departmentContext, while each write opens its own short-lived departmentContext. Generebonachat
 * saves a voucher, reloads it by number and passes it to PrintMyBonachatFidelite, which reprojects
 * it through GetBonachatFideliteInfoToPrint before calling ShowReport; PrintMyBonachat follows the
 * same load-then-report path for a credit note through GetBonachatInfoToPrint. Most errors end in
 * a message box, but the two projection methods and PrintMybonachatliste rethrow, and
 * GetJournalInfoToPrint returns null.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;

namespace Galvalia
{
    public static partial class mycalcul
    {
        static Model.departmentContext _context;

        /// <summary>
        /// Returns a detached copy of the voucher whose id matches obj.bonachatid, or null when
        /// none matches. Only the properties listed in the projection are filled, so any other
        /// property, such as totalfidelite or employeeid, keeps its default in the returned object.
        /// </summary>
        public static Model.bonachat GetBonachatFideliteInfoToPrint(Model.bonachat obj)
        {
            try
            {
                var x = Model.client.GetclientInfo(mycontext.clients.AsNoTracking(), false).Where(x => x.clientid == obj.clientid).FirstOrDefault();
                // The projection fills navigation properties such as client and site itself, so
                // callers can read mycavoir.client without an Include. The Where comes after the
                // Select, so it filters on the projected bonachatid.
                return mycontext.bonachats.AsNoTracking().Select(x => new Model.bonachat
                {
                    bonachatid = x.bonachatid,
                    clientid = x.clientid,
                    client = x.client,
                    siteid = x.siteid,
                    site = x.site,
                    bonachatnumero = x.bonachatnumero,
                    bonachatdate = x.bonachatdate,
                    numerointerne = x.numerointerne,
                    modepieceid = x.modepieceid,
                    modepiece = x.modepiece,
                    etatfactureid = x.etatfactureid,
                    etatfacture = x.etatfacture,
                    cloture = x.cloture,
                    datecreation = x.datecreation,
                    totalttc = x.totalttc,
                    acompte = x.acompte,
                    netapayer = x.netapayer,
                    description = x.description,
                    contrebonid = x.contrebonid,
                    montantinit = x.montantinit,
                    initialbonachatid = x.initialbonachatid,
                    initialbonachat = x.initialbonachat,
                    caissierid = x.caissierid,
                    caissier = x.caissier,
                    bloque = x.bloque,
                    userid = x.userid,
                    user = x.user,
                    iscontrebon = x.iscontrebon
                }).Where(x => x.bonachatid == obj.bonachatid).FirstOrDefault();
            }
            catch (Exception)
            {

                throw;
            }

        }

        /// <summary>
        /// Rebuilds the totals of each journal in lsjournee and writes them to its database row.
        /// The values are also set on the list's own objects, so the caller sees the new totals
        /// after the call. Journals with an id of 0 or less are skipped. A failed save moves on to
        /// the next journal, but a failure while reading or calculating ends the whole run with a
        /// message box.
        /// </summary>
        public static void recalculerjournee(List<Model.journalcaisse> lsjournee)
        {
            try
            {
                foreach (var item in lsjournee)
                {
                    // jr is the same reference as item, not a copy, so each assignment to jr below
                    // changes the caller's object.
                    var jr = item;
                    var Myjournalcaisseid = item.journalcaisseid;
                    if (Myjournalcaisseid > 0)
                    {
                        var ss = new ObservableCollection<Model.modereglement>(mycontext.modereglements.AsNoTracking().Where(x => x.hidevente == false).OrderBy(x => x.priorite));
                        // These views are read through the shared mycontext and loaded into memory
                        // at once, so every sum below runs in memory over this journal's rows
                        // only.
                        ObservableCollection<Model.cticketsview> mytk = new ObservableCollection<Model.cticketsview>(mycontext.cticketsviews.Where(x => x.journalcaisseid == Myjournalcaisseid).OrderBy(x => x.cticketid));
                        ObservableCollection<Model.depensesview> mydp = new ObservableCollection<Model.depensesview>(mycontext.depensesviews.Where(x => x.journalcaisseid == Myjournalcaisseid).OrderBy(x => x.depenseid));
                        ObservableCollection<Model.creglementsview> mycrgm = new ObservableCollection<Model.creglementsview>(mycontext.creglementsviews.Where(x => x.journalcaisseid == Myjournalcaisseid).OrderBy(x => x.creglementid));
                        // Offer payments are kept apart: rsoffre only feeds totaloffre, and offres
                        // is excluded from rspaye, so offers never count as money received. For
                        // ekart, the gap comes from montantecart, not montant.
                        var rsoffre = mycrgm.Where(x => x.modereglementid == (int)mydbinit.modereglement.offres).Sum(x => x.montant);
                        var rsecart = mycrgm.Where(x => x.modereglementid == (int)mydbinit.modereglement.ekart).Sum(x => x.montantecart);
                        List<Model.creglementsview> myegml = new List<Model.creglementsview>();
                        // rspaye is treated as money received. It holds positive amounts, any
                        // payment described exactly as "Retour Argent" even when its amount is
                        // zero or negative, and every ekart payment, minus offres. Its montant
                        // sum, totalencaissregl, is the base of the sales and gross figures.
                        var rspaye = mycrgm.Where(x => (x.montant > 0 || x.description == "Retour Argent" || x.modereglementid == (int)mydbinit.modereglement.ekart) && x.modereglementid != (int)mydbinit.modereglement.offres).ToList();
                        var totalencaissregl = rspaye.Where(x => x.modereglementid != (int)mydbinit.modereglement.offres).Sum(x => x.montant);
                        // A ticket counts as paid on account when it has a deposit and still owes
                        // more than 0.01, so a remainder of 0.01 or less is treated as settled.
                        // rsacptticket sums this journal's payments on those tickets.
                        var lsacptticket = mytk.Where(x => x.acompte > 0 && x.netapayer > 0.01m).Select(x => x.cticketid).ToList();
                        var rsacptticket = rspaye.Where(x => x.typeid == (int)mydbinit.documentype.ticket && lsacptticket.Contains(x.documentid)).Sum(x => x.montant);
                        var ltickets = mytk.Select(x => x.cticketid).ToList();
                        // compacptticket sums ticket payments whose ticket is not among this
                        // journal's tickets, that is, payments taken here on tickets that belong
                        // to another journal.
                        var compacptticket = rspaye.Where(x => x.typeid == (int)mydbinit.documentype.ticket && !ltickets.Contains(x.documentid)).Sum(x => x.montant);
                        // Example: totalencaissregl 1000, deposits on open tickets 200, payments
                        // on other journals' tickets 100 and rsecart 50 give ventereglee 1000 -
                        // (200 + 100 + 50) = 650, while recettebrut is 1000 + 50 = 1050.
                        jr.ventereglee = totalencaissregl - (rsacptticket + compacptticket + rsecart);
                        jr.acomptenewticket = rsacptticket;
                        jr.complementacompte = compacptticket;
                        jr.retourticket = mytk.Where(x => x.retour).Sum(x => x.totalttc);
                        jr.recettebrut = totalencaissregl + rsecart;
                        // The three expense groups split mydp with no overlap. depensedivers takes
                        // everything outside commission, commissioncredit and acomptepersonnel;
                        // acomptepersonnel takes commissioncredit and acomptepersonnel;
                        // totalcommission takes commission. The three therefore add up to
                        // totaldepense.
                        var listdepenses = mydp.Where(x => x.familledepenseid != (int)mydbinit.familledep.commissioncredit && x.familledepenseid != (int)mydbinit.familledep.acomptepersonnel && x.familledepenseid != (int)mydbinit.familledep.commission).ToList();
                        jr.depensedivers = listdepenses.Sum(x => x.montant);
                        var listdepacptusers = mydp.Where(x => x.familledepenseid == (int)mydbinit.familledep.acomptepersonnel || x.familledepenseid == (int)mydbinit.familledep.commissioncredit).ToList();
                        jr.acomptepersonnel = listdepacptusers.Sum(x => x.montant);
                        var rsouscommission = mydp.Where(x => x.familledepenseid == (int)mydbinit.familledep.commission).Sum(x => x.montant);
                        jr.totalcommission = rsouscommission;
                        var rsdepense = mydp.Sum(x => x.montant);
                        jr.totaldepense = rsdepense;
                        // Continuing the example with 300 of expenses, recettenet is 1050 - 300 =
                        // 750.
                        var recettenet = totalencaissregl + rsecart - rsdepense;
                        jr.recettenet = recettenet;
                        // Unlike the other modes, which sum montant alone, coupons add the gap
                        // amount to the paid amount.
                        var rscoupon = mycrgm.Where(x => x.modereglementid == (int)mydbinit.modereglement.coupon).Sum(x => x.montant + x.montantecart);
                        jr.totalcoupon = rscoupon;
                        // Outstanding credit is what is still owed on non-return tickets that
                        // received a deposit. Unlike lsacptticket, it also counts remainders above
                        // zero but not above 0.01.
                        var rscredvente = mytk.Where(x => x.retour == false && x.netapayer > 0 && x.acompte > 0).Sum(x => x.netapayer);
                        jr.totalcreditacompte = rscredvente;
                        jr.totaloffre = rsoffre;
                        jr.totalecart = rsecart + mycrgm.Where(x => x.modereglementid == 55).Sum(x => x.montantecart);
                        // totalespecenet takes every expense of the journal out of the cash
                        // collected, while totalespece keeps the gross cash. For example, 800 of
                        // cash and 300 of expenses give 500 net.
                        var totalespece = mycrgm.Where(x => x.modereglementid == (int)mydbinit.modereglement.espece).Sum(x => x.montant) - jr.totaldepense;
                        jr.totaldepense = mydp.Sum(x => x.montant);
                        jr.totalespecenet = totalespece;
                        jr.totalespece = mycrgm.Where(x => x.modereglementid == (int)mydbinit.modereglement.espece).Sum(x => x.montant);
                        var totalchequecollecte = mycrgm.Where(x => x.modereglementid == (int)mydbinit.modereglement.cheque).Sum(x => x.montant);
                        jr.totalcheque = totalchequecollecte;
                        var totalpostecollecte = mycrgm.Where(x => x.modereglementid == (int)mydbinit.modereglement.posmagizon).Sum(x => x.montant);
                        jr.totaltpe = totalpostecollecte;
                        var totalbonconventionregh = mycrgm.Where(x => x.modereglementid == (int)mydbinit.modereglement.bonconvention).Sum(x => x.montant);
                        jr.totalbonconvention = totalbonconventionregh;
                        var totaltkrestocollect = mycrgm.Where(x => x.modereglementid == (int)mydbinit.modereglement.ticketresto).Sum(x => x.montant);
                        jr.totaltkresto = totaltkrestocollect;
                        // totalregautre is what remains of all payments after the named modes.
                        // totalespece here is already net of totaldepense, and the three expense
                        // groups sum to totaldepense, so the expenses cancel out. The result
                        // equals all montant minus the espece, cheque, posmagizon, bonconvention
                        // and ticketresto amounts, which puts offres, coupon montant and ekart
                        // montant here.
                        var totalregautre = mycrgm.Sum(x => x.montant) - (totaltkrestocollect + totalespece + totalchequecollecte + totalpostecollecte + totalbonconventionregh) - jr.depensedivers - jr.acomptepersonnel - jr.totalcommission;
                        jr.totalregautre = totalregautre;

                        try
                        {
                            // Each journal is saved in its own new departmentContext, separate
                            // from the shared reading context, and that context is disposed after
                            // the save, so a failed save leaves no pending changes for the next
                            // journal.
                            using (var dbcontext = new Model.departmentContext())
                            {
                                // The row is reloaded by id and each computed total is copied onto
                                // it. If the row is missing, myobjtoupdate is null, the first
                                // assignment throws, and the catch below skips this journal.
                                var myobjtoupdate = dbcontext.journalcaisses.FirstOrDefault(x => x.journalcaisseid == Myjournalcaisseid);
                                myobjtoupdate.ventereglee = jr.ventereglee;
                                myobjtoupdate.retourticket = jr.retourticket;
                                myobjtoupdate.acomptenewticket = jr.acomptenewticket;
                                myobjtoupdate.complementacompte = jr.complementacompte;
                                myobjtoupdate.recettebrut = jr.recettebrut;
                                myobjtoupdate.totaldepense = jr.totaldepense;
                                myobjtoupdate.depensedivers = jr.depensedivers;
                                myobjtoupdate.acomptepersonnel = jr.acomptepersonnel;
                                myobjtoupdate.recettenet = jr.recettenet;
                                myobjtoupdate.totalecart = jr.totalecart; ;
                                myobjtoupdate.totalespece = jr.totalespece;
                                myobjtoupdate.totalespecenet = jr.totalespecenet;
                                myobjtoupdate.totalcheque = jr.totalcheque;
                                myobjtoupdate.totaltpe = jr.totaltpe;
                                myobjtoupdate.totalregautre = jr.totalregautre;
                                myobjtoupdate.totaltkresto = jr.totaltkresto;
                                // totalcredit is not computed in this method, so whatever value
                                // the caller's object already holds is written back.
                                myobjtoupdate.totalcredit = jr.totalcredit;
                                myobjtoupdate.totalcreditacompte = jr.totalcreditacompte;
                                myobjtoupdate.totalbonconvention = jr.totalbonconvention;
                                myobjtoupdate.totalcommission = jr.totalcommission;
                                myobjtoupdate.totalcoupon = jr.totalcoupon;
                                myobjtoupdate.totaloffre = jr.totaloffre;


                                // The entity is already tracked from the query above. Marking it
                                // Modified makes SaveChanges write every column of the row, not
                                // only those whose values changed.
                                dbcontext.journalcaisses.Attach(myobjtoupdate);
                                dbcontext.Entry(myobjtoupdate).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                dbcontext.SaveChanges();
                            }
                        }
                        catch (Exception mye)
                        {

                        }

                    }
                }



            }
            catch (Exception ex)
            {
                // Journals processed before the failing one stay saved.
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Turns a client's loyalty points into one purchase voucher worth every whole reduction
        /// those points cover, saves it, then prints it. Nothing is created when the client has
        /// fewer points than one reduction needs.
        /// </summary>
        public static void Generebonachat(Model.client Selectedclient)
        {
            try
            {


                if (Selectedclient.pointfidelite < mydbinit.myconfigfidelite.nbrpoints_reduction)
                {
                    return;
                }
                // The number is taken before the transaction opens, for the current year, and
                // later serves as the only key for reloading the saved voucher to print it.
                var numero = Model.bonachat.Getnumber(mycontext.bonachats, DateTime.Now.Year);
                // Only whole reductions count. With nbrpoints_reduction 1000, valeur_reduction 500
                // and 2350 points, Math.Truncate(2.35) is 2, so tot is 1000 and totpointutilise is
                // 2000; the 350 leftover points are not used.
                var tot = (Math.Truncate(Selectedclient.pointfidelite / mydbinit.myconfigfidelite.nbrpoints_reduction) * (mydbinit.myconfigfidelite.valeur_reduction));
                var totpointutilise = (Math.Truncate(Selectedclient.pointfidelite / mydbinit.myconfigfidelite.nbrpoints_reduction) * (mydbinit.myconfigfidelite.nbrpoints_reduction));
                using (var db = new Model.departmentContext())
                {
                    try
                    {
                        // The transaction wraps the single insert, and the catch below rolls it
                        // back if the save or the commit throws.
                        db.Database.BeginTransaction();

                        var myobj = new Model.bonachat()
                        {
                            bonachatnumero = numero,
                            bonachatdate = DateTime.Now,
                            datecreation = DateTime.Now,
                            clientid = Selectedclient.clientid,
                            etatfactureid = 1,
                            modepieceid = 1,
                            siteid = mydbinit.mysite.siteid,
                            totalttc = tot,
                            netapayer = tot,
                            caissierid = mydbinit.mycaissier.employeeid,
                            employeeid = mydbinit.myvendeur.employeeid,
                            userid = mydbinit.CurrentUser.userid,
                            totalfidelite = totpointutilise
                        };

                        db.bonachats.Add(myobj);
                        db.SaveChanges();
                        db.Database.CommitTransaction();
                        try
                        {
                            // Printing runs after the commit inside its own catch, so a print
                            // failure shows a message but keeps the saved voucher. The voucher is
                            // reloaded by number through mycontext instead of reusing myobj.
                            PrintMyBonachatFidelite(Model.bonachat.Getfbonachat(mycontext.bonachats, numero), true, false, 2);
                        }
                        catch (Exception printex)
                        {
                            DXMessageBox.Show(printex.Message);
                        }
                    }
                    catch (Exception ex)
                    {
                        db.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message);
                    }

                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Same projection as GetBonachatFideliteInfoToPrint, but for the credit note matched by
        /// obj.cavoirid. It returns null when none matches, and only the listed properties,
        /// navigation ones included, are filled.
        /// </summary>
        public static Model.cavoir GetBonachatInfoToPrint(Model.cavoir obj)
        {
            try
            {
                var x = Model.client.GetclientInfo(mycontext.clients.AsNoTracking(), false).Where(x => x.clientid == obj.clientid).FirstOrDefault();
                return mycontext.cavoirs.AsNoTracking().Select(x => new Model.cavoir
                {
                    cavoirid = x.cavoirid,
                    clientid = x.clientid,
                    client = x.client,
                    siteid = x.siteid,
                    site = x.site,
                    cavoirnumero = x.cavoirnumero,
                    cavoirdate = x.cavoirdate,
                    numerointerne = x.numerointerne,
                    modepieceid = x.modepieceid,
                    modepiece = x.modepiece,
                    etatfactureid = x.etatfactureid,
                    etatfacture = x.etatfacture,
                    cloture = x.cloture,
                    datecreation = x.datecreation,
                    totalbrutht = x.totalbrutht,
                    remise = x.remise,
                    vremise = x.vremise,
                    totalnetht = x.totalnetht,
                    totaltva = x.totaltva,
                    droittimbre = x.droittimbre,
                    totalttc = x.totalttc,
                    acompte = x.acompte,
                    netapayer = x.netapayer,
                    totalqte = x.totalqte,
                    totalrs = x.totalrs,
                    rspaye = x.rspaye,
                    tauxrs = x.tauxrs,
                    cbrid = x.cbrid,
                    cbr = x.cbr,
                    cfactureid = x.cfactureid,
                    cfacture = x.cfacture,
                    description = x.description,
                    cticket = x.cticket,
                    cticketid = x.cticketid
                }).Where(x => x.cavoirid == obj.cavoirid).FirstOrDefault();
            }
            catch (Exception)
            {

                throw;
            }

        }

        /// <summary>
        /// Prints one credit note with the Defaultbonachat report. The end-of-voucher message from
        /// the retail configuration goes in paramstring4. When no credit note matches, mycavoir is
        /// null, and the resulting exception is shown as an error message rather than thrown.
        /// </summary>
        public static void PrintMyBonachat(Model.cavoir entety, bool isdirect, bool dupliquer, int nbrcopy)
        {
            try
            {


                var mycavoir = GetBonachatInfoToPrint(entety);
                var myclients = mycavoir.client;
                var mycreglement = mycontext.creglements.Where(x => x.typeid == (int)mydbinit.documentype.ticket && x.documentid == mycavoir.cticketid);
                var clients = new ObservableCollection<Model.client>
                {
                    myclients
                };

                // The report source holds exactly one client and one credit note, and isdirect is
                // passed through to ShowReport unchanged.
                var source = new Model.MyMasterObjectSource()
                { clients = clients, cavoirs = new ObservableCollection<Model.cavoir>() { mycavoir }, paramstring4 = mydbinit.Getrowretailconfig("messagefinbonachat", 0, "", "", 0, "", 0) };
                ShowReport(source, mydbinit.Defaultbonachat, isdirect: isdirect, isdupliquer: false, 1, false);
            }
            catch (Exception EX)
            {
                DXMessageBox.Show("Erreur", EX.Message, System.Windows.MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Prints a list of vouchers with the Journalbonachat report and passes duau through as
        /// paramstring. It first replaces the shared mycontext, so later reads through it start
        /// from a new context with nothing tracked.
        /// </summary>
        public static void PrintMybonachatliste(ObservableCollection<Model.bonachat> prod, string duau)
        {
            try
            {
                mycontext = new Model.departmentContext();

                ShowReport(new Model.MyMasterObjectSource() { bonachats = prod, paramstring = duau }, "Journalbonachat");


            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Prints one loyalty voucher. It reloads the voucher and its client through
        /// GetBonachatFideliteInfoToPrint, then sends them to the DefaultbonachatFidelite report.
        /// </summary>
        public static void PrintMyBonachatFidelite(Model.bonachat entety, bool isdirect, bool dupliquer, int nbrcopy)
        {
            try
            {


                var mycavoir = GetBonachatFideliteInfoToPrint(entety);
                var myclients = mycavoir.client;
                var clients = new ObservableCollection<Model.client>
                {
                    myclients
                };
                var bonach = new ObservableCollection<Model.bonachat>
                {
                    mycavoir
                };

                var source = new Model.MyMasterObjectSource()
                { clients = clients, bonachats = bonach, paramstring4 = mydbinit.Getrowretailconfig("messagefinbonachat", 0, "", "", 0, "", 0) };

                // When the report name is null or empty, nothing is shown and no error is raised.
                if (!string.IsNullOrEmpty(mydbinit.DefaultbonachatFidelite))
                {
                    ShowReport(source, mydbinit.DefaultbonachatFidelite, isdirect: isdirect, isdupliquer: false, 1, false);

                }


            }
            catch (Exception EX)
            {
                DXMessageBox.Show("Erreur", EX.Message, System.Windows.MessageBoxButton.OK);
            }
        }
        /// <summary>
        /// Loads only the header of a cash journal for printing: its ids, user, site, open and
        /// close dates and closed flag. None of the totals are copied. It first swaps in a new
        /// shared mycontext.
        /// </summary>
        public static Model.journalcaisse GetJournalInfoToPrint(Model.journalcaisse obj)
        {
            try
            {
                mycontext = new Model.departmentContext();
                return mycontext.journalcaisses.Select(x => new Model.journalcaisse()
                {
                    journalcaisseid = x.journalcaisseid,
                    userid = x.userid,
                    user = x.user,
                    employeeid = x.employeeid,
                    siteid = x.siteid,
                    site = x.site,
                    dateouverture = x.dateouverture,
                    datecloture = x.datecloture,
                    isclosed = x.isclosed
                }).Where(x => x.journalcaisseid == obj.journalcaisseid).FirstOrDefault();
            }
            catch (Exception)
            {

                // Any query failure yields null, the same result as when no journal matches, so
                // callers cannot tell the two cases apart.
                return null;
            }
        }

    }

}
