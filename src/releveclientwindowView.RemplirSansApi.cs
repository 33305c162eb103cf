/*
 * Builds a client statement without going through an API. It reads the client's invoices, tickets,
 * credit notes, delivery and return documents, payments and expense entries straight from the EF
 * Core context. Each one becomes a detreleveclient row, ordered by date and by a priority that
 * follows category order. An opening-balance row and a closing "Solde Période" row bracket the
 * list, and a single pass then computes the running balance stored in each row's solde. The combo
 * box mode, the datedebut/datefin range and the mydbinit flags decide which kinds are loaded;
 * results go to Detreleves and the Mytotal* properties before the grid is refreshed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using Microsoft.EntityFrameworkCore;

namespace Galvalia
{
    public partial class releveclientwindowView : Window, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Fills the statement for myclient; any exception is shown in a message box rather than
        /// thrown. The opening-balance figures come from Selectedclient, while the document queries
        /// filter on myclient.clientid.
        /// </summary>
        public void remplir_sansapi(Galvalia.Model.client myclient)
        {
            var datedebutsaisie = datedebut;
            try
            {
                // Mode index 0 loads both invoice-side documents (factures, avoirs) and BL/BR
                // documents, 1 only invoice-side, 2 only BL/BR, and 3 or more neither; tickets,
                // payments and expenses are governed by other conditions.
                bool ispaiement = combomode.SelectedIndex <= 1;
                bool isfamille = combomode.SelectedIndex == 0 || combomode.SelectedIndex == 2;

                // Reset first so that a null client leaves an empty grid.
                Detreleves = new System.Collections.ObjectModel.ObservableCollection<Model.detreleveclient>();
                // With no client, the title and code are blanked and the method returns before any
                // query; datedebut has not been changed on this path, so nothing needs restoring.
                if (myclient == null)
                {
                    Mytitle = "Relevé Client : ";
                    txtcode.Text = "";
                    RaisePropertyChanged("Mytitle");
                    return;
                }

                Mytitle = "Relevé Client : " + myclient.nom;
                txtcode.Text = myclient.clientcode;
                RaisePropertyChanged("Mytitle");

                // datedepart defaults to now and the opening balance to zero; both stay that way
                // when there is neither an initial balance nor a start date, so the opening row
                // would sort after every document until it is moved further down.
                DateTime datedepart = DateTime.Now; decimal mysoldedepart = 0;
                DateTime datestock;
                // With an initial balance there are three cases. If the initial balance is dated
                // on or after the start date, the statement starts there with that balance and
                // datedebut is pulled forward to it: a start on day 1 and an initial balance dated
                // day 10 give documents from day 10 only. If the start date is later,
                // calculsoldedepart computes the balance at the start date from the initial
                // balance. With no start date, the initial balance date becomes the start.
                if (Selectedclient.soldeinitial != 0)
                {
                    if (datedebut != null && Selectedclient.datesoldeinitial.Date >= datedebut)
                    {
                        datedepart = Selectedclient.datesoldeinitial; mysoldedepart = Selectedclient.soldeinitial; datedebut = datedepart.Date;
                    }
                    else if (datedebut != null)
                    {
                        datedepart = datedebut.Value;
                        mysoldedepart = calculsoldedepart(myclient.clientid, datedepart, Selectedclient.soldeinitial, Selectedclient.datesoldeinitial.Date);
                    }
                    else { datedepart = Selectedclient.datesoldeinitial.Date; mysoldedepart = Selectedclient.soldeinitial; datedebut = datedepart; }

                }
                else
                {
                    // Without an initial balance, the start-date balance is computed only in
                    // period mode 0; in other modes it stays zero.
                    if (datedebut != null)
                    {
                        datedepart = datedebut.Value;
                        if (mydbinit.modeperiodereleve == 0)
                        {
                            mysoldedepart = calculsoldedepart(myclient.clientid, datedepart, 0, null);
                        }
                    }
                }

                // Period mode 1 always starts from zero, overriding any balance computed above; no
                // opening row is added in that mode either.
                if (mydbinit.modeperiodereleve == 1)
                {
                    mysoldedepart = 0;
                }
                // Cut-off date: the end date if given, else today, and never later than today.
                // Rows dated after it stay in the list but are flagged invisible, and the closing
                // row is dated on it.
                if (datefin == null) datestock = DateTime.Now.Date; else datestock = datefin.Value;
                if (datestock > DateTime.Now.Date)
                {
                    datestock = DateTime.Now.Date;
                }

                List<Model.cfacture> myreleveclientfactures = new List<Model.cfacture>();
                List<Model.cavoir> myreleveclientavoirs = new List<Model.cavoir>();
                // Invoices and credit notes are read only in modes 0 and 1, and only when
                // cfacturefictif is off; otherwise the lists stay empty and the later loops and
                // sums see no rows.
                if (ispaiement)
                {
                    if (!mydbinit.cfacturefictif)
                    {
                        // Filters compare the date part only, so the end date includes its whole
                        // day; a null bound removes that side of the filter.
                        myreleveclientfactures = (from x in mycontext.cfactures.AsNoTracking()
                                                  where (x.clientid == myclient.clientid
                                         && (datedebut == null || x.cfacturedate.Date >= datedebut) && (datefin == null || x.cfacturedate.Date <= datefin))
                                                  orderby x.cfacturedate, x.cfacturenumero
                                                  select x).ToList();

                    }
                    if (!mydbinit.cfacturefictif)
                    {
                        myreleveclientavoirs = (from x in mycontext.cavoirs.AsNoTracking()
                                                where (x.clientid == myclient.clientid
                                       && (datedebut == null || x.cavoirdate.Date >= datedebut) && (datefin == null || x.cavoirdate.Date <= datefin))
                                                orderby x.cavoirdate, x.cavoirnumero
                                                select x).ToList();

                    }
                }
                List<Model.cticket> myreleveclienttickets = new List<Model.cticket>();
                // Tickets already transferred are left out.
                if (!mydbinit.ignoreticket)
                {
                    myreleveclienttickets = (from x in mycontext.ctickets.AsNoTracking()
                                             where (x.clientid == myclient.clientid
                                   && (datedebut == null || x.cticketdate.Date >= datedebut) && x.transfere == false && (datefin == null || x.cticketdate.Date <= datefin))
                                             orderby x.cticketdate, x.cticketnumero
                                             select x).ToList();
                }

                // These stay null, not empty, outside modes 0 and 2; later code guards them with a
                // null check or with isfamille.
                List<Model.cbl> myreleveclientbls = null;
                List<Model.cbr> myreleveclientbrs = null;
                if (isfamille)
                {

                    myreleveclientbls = (from x in mycontext.cbls.AsNoTracking()
                                         where (x.clientid == myclient.clientid && x.transfere == false
                               && (datedebut == null || x.cbldate.Date >= datedebut) && (datefin == null || x.cbldate.Date <= datefin))
                                         orderby x.cbldate, x.cblnumero
                                         select x).ToList();

                    myreleveclientbrs = (from x in mycontext.cbrs.AsNoTracking()
                                         where (x.clientid == myclient.clientid && x.transfere == false
                               && (datedebut == null || x.cbrdate.Date >= datedebut) && (datefin == null || x.cbrdate.Date <= datefin))
                                         orderby x.cbrdate, x.cbrnumero
                                         select x).ToList();

                }

                // Payments are always loaded, whatever the mode, ordered by date then id and
                // projected through creglement.GetfichesuivedetInfo.
                var myreleveclientreglements = Model.creglement.GetfichesuivedetInfo(mycontext.creglements.AsNoTracking()
                                       .Where(x => (x.clientid == myclient.clientid
                           && (datedebut == null || x.date.Date >= datedebut) && (datefin == null || x.date.Date <= datefin))).OrderBy(x => x.date).ThenBy(x => x.creglementid)).ToList();
                // This query has no client filter: it reads every expense tied to a BR in the
                // range, and the client filter is applied in memory below.
                var myreleveclientdepensecbrs = Model.depense.GetfichesuivedetInfo(mycontext.depenses.AsNoTracking().Where(x => x.cbrid != null
                                     && (datedebut == null || x.date.Date >= datedebut) && (datefin == null || x.date.Date <= datefin)).OrderBy(x => x.date).ThenBy(x => x.depenseid), null).ToList();


                // Expense entries of family 11 for this client become "Credit Client" rows.
                var myreleveclientdepensefamilles = Model.depense.GetfichesuivedetInfo(mycontext.depenses.AsNoTracking().Where(x => x.familledepenseid == 11
                                    && x.clientid == myclient.clientid
                                    && (datedebut == null || x.date.Date >= datedebut) && (datefin == null || x.date.Date <= datefin)).OrderBy(x => x.date).ThenBy(x => x.depenseid), null).ToList();

                // Deferred in-memory filter over the already loaded list, enumerated once by the
                // refund loop.
                var myreleveclientdepenseclients = myreleveclientdepensecbrs.Where(x => x.clientid == myclient.clientid);


                // All payment detail lines are fetched in one query by the distinct payment ids,
                // then matched to each payment inside the loop, instead of one query per payment.
                List<long> distregid = myreleveclientreglements.Select(x => x.creglementid).Distinct().ToList();
                var allmyreglementdet = mycontext.creglementdets.AsNoTracking().Where(x => distregid.Contains(x.creglementid)).ToList();

                // prio rises by one for each row in insertion order, so rows on the same date keep
                // this category order: invoices, tickets, credit notes, BL, BR, payments, refunds,
                // credit-client entries. Only the opening row keeps 0. mynbcolis is never changed,
                // so the closing row starts with zero amounts.
                int prio = 0;
                decimal mynbcolis = 0;

                List<Model.detreleveclient> mydetreleveitems = new List<Model.detreleveclient>();
                // Added only in period mode 0; its debit carries the start balance so the running
                // sum begins from it.
                if (mydbinit.modeperiodereleve == 0)
                {
                    mydetreleveitems.Add(new Model.detreleveclient { priorite = prio, detid = 0, docid = "", dateoperation = datedepart, annee = datedepart.Year, designation = "Solde de départ", mode = "", etat = "", typelibelle = "soldedepart", debit = mysoldedepart, credit = 0, solde = mysoldedepart, echeance = datedepart });


                }
                // Invoices are debits at their TTC total, and a remaining amount above 0.1 in
                // absolute value marks them unpaid. The solde set here is overwritten by the
                // running-balance pass.
                foreach (var item in myreleveclientfactures)
                {
                    prio++;
                    mydetreleveitems.Add(new Model.detreleveclient
                    {
                        priorite = prio,
                        detid = item.cfactureid,
                        docid = item.cfacturenumero.ToString(),
                        dateoperation = item.cfacturedate.Date,
                        annee = item.cfacturedate.Year,
                        designation = "Facture",
                        typelibelle = "Facture",
                        mode = "Facture " + getTypeFacture(item.typefactureid),
                        etat = Math.Abs(item.netapayer) > (decimal)0.1 ? "Non réglée" : "Réglée",
                        debit = item.totalttc,
                        credit = 0,
                        solde = mysoldedepart,
                        echeance = item.cfacturedate.Date,
                        isvisible = item.cfacturedate.Date <= datestock ? true : false
                    });
                }
                if (!mydbinit.ignoreticket)
                {
                    foreach (var item in myreleveclienttickets)
                    {
                        prio++;
                        mydetreleveitems.Add(new Model.detreleveclient
                        {
                            priorite = prio,
                            detid = item.cticketid,
                            docid = item.cticketnumero.ToString(),
                            dateoperation = item.cticketdate.Date,
                            annee = item.cticketdate.Year,
                            designation = "Ticket",
                            mode = "Ticket",
                            typelibelle = "Ticket",
                            etat = Math.Abs(item.netapayer) > (decimal)0.1 ? "Non réglée" : "Réglée",
                            debit = item.totalttc,
                            credit = 0,
                            solde = mysoldedepart,
                            echeance = item.cticketdate.Date,
                            isvisible = item.cticketdate.Date <= datestock ? true : false
                        });
                    }
                }
                // Credit notes are credits. They count as unsettled when the remaining amount
                // rounded to three decimals is above zero, which is stricter than the 0.1
                // tolerance used for the other documents.
                foreach (var item in myreleveclientavoirs)
                {
                    prio++;
                    mydetreleveitems.Add(new Model.detreleveclient
                    {
                        priorite = prio,
                        detid = item.cavoirid,
                        docid = item.cavoirnumero.ToString(),
                        dateoperation = item.cavoirdate.Date,
                        annee = item.cavoirdate.Year,
                        designation = "Avoir",
                        mode = "Avoir",
                        typelibelle = "Avoir",
                        etat = Math.Round(item.netapayer, 3) > 0 ? "Non réglé" : "Réglé",
                        debit = 0,
                        credit = item.totalttc,
                        solde = mysoldedepart,
                        echeance = item.cavoirdate.Date,
                        isvisible = item.cavoirdate.Date <= datestock ? true : false
                    });
                }
                if (myreleveclientbls != null)
                {
                    foreach (var item in myreleveclientbls)
                    {
                        prio++;
                        mydetreleveitems.Add(new Model.detreleveclient
                        {
                            priorite = prio,
                            detid = item.cblid,
                            docid = item.cblnumero.ToString(),
                            dateoperation = item.cbldate.Date,
                            annee = item.cbldate.Year,
                            designation = "BL",
                            mode = "BL",
                            typelibelle = "BL",
                            etat = Math.Abs(item.netapayer) > (decimal)0.1 ? "Non réglée" : "Réglée",
                            debit = item.totalttc,
                            credit = 0,
                            solde = mysoldedepart,
                            echeance = item.cbldate.Date,
                            isvisible = item.cbldate.Date <= datestock ? true : false
                        });
                    }
                    // Return documents are credits, like credit notes.
                    foreach (var item in myreleveclientbrs)
                    {
                        prio++;
                        mydetreleveitems.Add(new Model.detreleveclient
                        {
                            priorite = prio,
                            detid = item.cbrid,
                            docid = item.cbrnumero.ToString(),
                            dateoperation = item.cbrdate.Date,
                            annee = item.cbrdate.Year,
                            designation = "BR",
                            mode = "BR",
                            typelibelle = "BR",
                            etat = Math.Abs(item.netapayer) > (decimal)0.1 ? "Non réglée" : "Réglée",
                            credit = item.totalttc,
                            debit = 0,
                            solde = mysoldedepart,
                            echeance = item.cbrdate.Date,
                            isvisible = item.cbrdate.Date <= datestock ? true : false
                        });
                    }
                }

                // Each payment yields either a rebate row or a payment row; a payment row may be
                // followed by a withholding-tax row with the same date and creglementid.
                foreach (var item in myreleveclientreglements)
                {
                    prio++;
                    // getdocreglement receives only this payment's detail lines; a non-empty
                    // result is placed on a new line under the designation.
                    string doc = getdocreglement(item, allmyreglementdet.Where(x => x.creglementid == item.creglementid).ToList());
                    if (doc != null && doc != "")
                    {
                        doc = " \r\n" + doc;
                    }

                    // A payment with a rebate amount produces only the rebate row, with the rebate
                    // as debit. With status 4, shown as "Impayé", the same amount is also
                    // credited, so the row nets to zero in the balance.
                    if (item.ristourne > 0)
                        mydetreleveitems.Add(new Model.detreleveclient
                        {
                            priorite = prio,
                            detid = item.creglementid,
                            docid = item.creglementid.ToString(),
                            dateoperation = item.date.Date,
                            annee = item.date.Year,
                            designation = "Ristourne " + item.modereglement.libelle + " " + item.numero + doc,
                            mode = item.modereglement.libelle,
                            typelibelle = "Ristourne",
                            etat = item.statusreglementid != 4 ? (item.echeance.Date <= DateTime.Now.Date ? "Payé" : "Echu") : "Impayé",
                            debit = item.ristourne,
                            credit = item.statusreglementid == 4 ? item.ristourne : 0,
                            solde = mysoldedepart,
                            echeance = item.echeance.Date,
                            isvisible = item.date.Date <= datestock ? true : false

                        });

                    else
                    {
                        // The credit uses the net amount when it is positive, else the gross
                        // amount. Status 4 also adds the net amount as a debit, so an unpaid
                        // payment with net 100 gives debit 100 and credit 100 and leaves the
                        // balance unchanged. Other statuses show "Payé" once the due date is today
                        // or earlier, else "Echu".
                        mydetreleveitems.Add(new Model.detreleveclient
                        {
                            priorite = prio,
                            detid = item.creglementid,
                            docid = item.creglementid.ToString(),
                            dateoperation = item.date.Date,
                            annee = item.date.Year,
                            designation = "Reglement " + item.modereglement.libelle + " " + item.numero + doc,
                            mode = item.modereglement.libelle,
                            typelibelle = "Reglement",
                            etat = item.statusreglementid != 4 ? (item.echeance.Date <= DateTime.Now.Date ? "Payé" : "Echu") : "Impayé",
                            debit = item.statusreglementid == 4 ? item.montantnet : 0,
                            credit = item.montantnet > 0 ? item.montantnet : item.montant,
                            solde = mysoldedepart,
                            echeance = item.echeance.Date,
                            isvisible = item.date.Date <= datestock ? true : false

                        });

                        // Withholding tax is credited as its own row, and an equal debit reverses
                        // it when the payment is unpaid.
                        if (item.montantrs > 0)
                        {
                            {
                                prio++;
                                mydetreleveitems.Add(new Model.detreleveclient
                                {
                                    priorite = prio,
                                    detid = item.creglementid,
                                    docid = item.creglementid.ToString(),
                                    dateoperation = item.date.Date,
                                    annee = item.date.Year,
                                    designation = "Retenue à la source ",
                                    mode = "RS",
                                    typelibelle = "RS",
                                    etat = "Retenue",
                                    debit = item.statusreglementid == 4 ? item.montantrs : 0,
                                    credit = item.montantrs,
                                    solde = mysoldedepart,
                                    echeance = item.date.Date,
                                    isvisible = item.date.Date <= datestock ? true : false
                                });
                            }
                        }
                    }
                }


                // Money returned to the client is a debit; with status 4, an equal credit cancels
                // it out.
                foreach (var item in myreleveclientdepenseclients)
                {
                    string des = getdescription(item);
                    prio++;
                    mydetreleveitems.Add(new Model.detreleveclient
                    {
                        priorite = prio,
                        detid = item.depenseid,
                        docid = item.depenseid.ToString(),
                        dateoperation = item.date.Date,
                        annee = item.date.Year,
                        designation = des,
                        mode = item.modereglement.libelle,
                        typelibelle = "Retour Argent",
                        etat = item.statusreglementid != 4 ? (item.echeance.Date <= DateTime.Now.Date ? "Payé" : "Echu") : "Impayé",
                        credit = item.statusreglementid == 4 ? item.montant : 0,
                        debit = item.montant,
                        solde = mysoldedepart,
                        echeance = item.echeance.Date,
                        isvisible = item.date.Date <= datestock ? true : false

                    });
                }
                foreach (var item in myreleveclientdepensefamilles)
                {
                    prio++;
                    string des = getdescription(item);
                    mydetreleveitems.Add(new Model.detreleveclient
                    {
                        priorite = prio,
                        detid = item.depenseid,
                        docid = item.depenseid.ToString(),
                        dateoperation = item.date.Date,
                        annee = item.date.Year,
                        designation = des,
                        mode = item.modereglement.libelle,
                        typelibelle = "Credit Client",
                        etat = item.statusreglementid != 4 ? (item.echeance.Date <= DateTime.Now.Date ? "Payé" : "Echu") : "Impayé",
                        credit = item.statusreglementid == 4 ? item.montant : 0,
                        debit = item.montant,
                        solde = mysoldedepart,
                        echeance = item.echeance.Date,
                        isvisible = item.date.Date <= datestock ? true : false
                    });
                }
                // Sorting by date then priority puts the opening row first on its day; m1 is then
                // the earliest row overall.
                var mydetreleveitemsso = mydetreleveitems.OrderBy(x => x.dateoperation).ThenBy(x => x.priorite).ToList();
                var m1 = mydetreleveitemsso.FirstOrDefault();
                // Only the opening row has priority 0, so msd is null outside period mode 0.
                var msd = mydetreleveitemsso.Where(x => x.priorite == 0).FirstOrDefault();
                if (msd != null)
                {
                    msd.debit = mysoldedepart;
                    // With no start date, the opening row was dated now, so it is moved to the
                    // earliest row's date; the sort below then places it first on that date.
                    if (datedebut == null)
                    {
                        msd.dateoperation = m1.dateoperation;
                        msd.echeance = m1.dateoperation;
                        msd.annee = m1.dateoperation.Year;
                    }
                }
                prio++;

                // Closing row, appended after the sort with the highest priority so it comes last
                // on its day; because it is dated on the cut-off, any row dated later still
                // follows it.
                mydetreleveitemsso.Add(new Model.detreleveclient
                {
                    priorite = prio,
                    detid = 0,
                    docid = "",
                    dateoperation = datestock,
                    annee = datestock.Year,
                    designation = "Solde Période",
                    typelibelle = "soldefinal",
                    mode = "",
                    etat = "",
                    debit = mynbcolis,
                    credit = 0,
                    solde = mynbcolis,
                    echeance = datestock
                });


                // Sorting again by the date part places the moved opening row and the closing row
                // correctly.
                Detreleves = new System.Collections.ObjectModel.ObservableCollection<Model.detreleveclient>(mydetreleveitemsso.OrderBy(x => x.dateoperation.Date).ThenBy(x => x.priorite).ToList());
                decimal currsolde = 0;
                // Each row's solde is the cumulative debit minus credit up to and including that
                // row; for example, opening 500, invoice 200 and payment 150 give 500, 700 and
                // 550. The closing row adds zero because its debit is still zero when it is
                // reached, so its solde equals the balance so far. Its debit and credit are then
                // replaced by the totals of all other rows, 700 and 150 here.
                foreach (var item in Detreleves)
                {
                    currsolde = currsolde + (item.debit - item.credit);
                    item.solde = currsolde;
                    if (item.typelibelle == "soldefinal")
                    {
                        item.debit = Detreleves.Where(x => x.typelibelle != "soldefinal").Sum(x => x.debit);
                        item.credit = Detreleves.Where(x => x.typelibelle != "soldefinal").Sum(x => x.credit);
                    }
                }
                RaisePropertyChanged("Detreleves");
                Mytotalfacture = myreleveclientfactures.Sum(x => x.totalttc);
                Mytotalavoir = myreleveclientavoirs.Sum(x => x.totalttc);
                Mytotalbl = myreleveclientbls != null ? myreleveclientbls.Sum(x => x.totalttc) : 0;
                Mytotalretour = myreleveclientbrs != null ? myreleveclientbrs.Sum(x => x.totalttc) : 0;
                // Payments with status 4 are excluded from the payment total.
                Mytotalreglement = myreleveclientreglements.Where(x => x.statusreglementid != 4).Sum(x => x.montant);
                Mytotalrestefacture = myreleveclientfactures.Sum(x => x.netapayer);
                Mytotalresteavoir = myreleveclientavoirs.Sum(x => x.netapayer);
                // The remaining BL/BR totals are updated only in modes 0 and 2; otherwise they
                // keep their previous values.
                if (isfamille)
                {
                    Mytotalrestebl = myreleveclientbls.Sum(x => x.netapayer);
                    Mytotalrestebr = myreleveclientbrs.Sum(x => x.netapayer);
                }
                // The final balance is the running sum after the last row, including any rows
                // dated after the cut-off.
                Mysoldefinal = currsolde;
                Myecheance = Selectedclient.echeance;

                // Unassigned payment amount: differences above 0.1 with no credit-note amount,
                // read from the vcreglementgraffect view for Selectedclient. The nullable cast
                // makes an empty set sum to null, which is returned as zero.
                Mytotalnaffect = mycontext.vcreglementgraffect.AsNoTracking().Where(x => x.clientid == Selectedclient.clientid && x.diff > (decimal)0.1 && x.montantav == 0).Sum(x => (decimal?)x.diff).GetValueOrDefault();
                raisemultipleproperties();

                gridControl0.RefreshData();

                // The client is read again so that its stored current balance can be shown in the
                // window title with the "# ##0.000" pattern, to three decimals.
                var client = mycontext.clients.AsNoTracking().Where(vv => vv.clientid == myclient.clientid).FirstOrDefault();
                if (client != null)
                {
                    this.Title = "Relevé Client " + client.nom + " Solde Actuel = " + client.solde.ToString("# ##0.000");
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
            // Restores the start date entered by the user, which the initial-balance branches may
            // have replaced; this line is reached both after success and after a caught exception.
            datedebut = datedebutsaisie;
        }
    }
}
