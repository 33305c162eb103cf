/*
 * Builds a client's account statement for the selected date range from invoices, tickets, credit
 * notes, delivery and return notes, receipts and expenses, filling three collections in one pass.
 * Each document adds a summary row to _detreleves, its product lines to a shared temp list that
 * becomes _detreleve2s, and an echeancier entry to _journalclt that carries those product lines.
 * The counters m, n and o record creation order for each collection and later break ties when rows
 * are sorted by date. Running balances are computed only after sorting. The totals are then
 * published, and remplir_doc rebuilds the documents list.
 */
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Net.Http.Json;
using System.Windows;

namespace Galvalia.ViewModels
{
    public partial class releveclientViewModel : DevExpress.Mvvm.ViewModelBase
    {
        /// <summary>
        /// Returns the statement for myclient, built from the view model's filters: datedebut,
        /// datefin, Affichfacture, Affichbl and the mydbinit flags. A null datedebut or datefin
        /// drops that bound. The call replaces mycontext and rewrites _detreleves, _detreleve2s,
        /// _journalclt, the title and the totals. Callers should therefore read the returned
        /// collection or the raised properties, not references they held before the call. The
        /// initial balance and Myecheance come from Selectedclient rather than myclient.
        /// </summary>
        private ObservableCollection<detreleveclient> remplir_releve(client myclient)
        {
            try
            {
                // A new context is created on every call, so each statement reads current data.
                mycontext = new departmentContext();

                // The three collections are emptied in place first. The null-client return, or a
                // failure before they are replaced, therefore leaves them empty or partial instead
                // of still showing the previous client.
                _detreleves.Clear();
                _detreleve2s.Clear();
                _journalclt.Clear();

                // With no client, the collections are cleared and the empty statement is returned
                // without querying. Mytitle is not raised on this path.
                if (myclient == null)
                {
                    Mytitle = "Relevé Client : ";
                    return _detreleves;
                }
                else
                    Mytitle = "Relevé Client : " + myclient.nom;

                // The title is raised only once a client is known.
                RaisePropertyChanged("Mytitle");

                // Because these start empty rather than null, the invoice and credit-note loops
                // and their Sum calls run without checks.
                List<cfacture> mycfactures = new List<cfacture>();
                List<cavoir> mycavoir = new List<cavoir>();

                // When invoices are not shown, both lists stay empty, and their totals below come
                // out as 0.
                if (Affichfacture == true)
                {
                    // When invoices are set as fictitious, invoices and credit notes are left out
                    // even if shown.
                    if (mydbinit.cfacturefictif == false)
                        mycfactures = mycontext.cfactures.Where(x => x.clientid == myclient.clientid &&
                        (datedebut != null ? x.cfacturedate.Date >= datedebut : true) && (datefin != null ?
                        x.cfacturedate.Date <= datefin : true))
                        .OrderBy(x => x.cfacturedate).ThenBy(x => x.cfacturenumero).ToList();

                    // The same flag test is repeated here, so credit notes follow exactly the same
                    // condition as invoices.
                    if (mydbinit.cfacturefictif == false)
                        mycavoir = mycontext.cavoirs.Where(x => x.clientid == myclient.clientid &&
                    (datedebut != null ? x.cavoirdate.Date >= datedebut : true) && (datefin != null ? x.cavoirdate.Date <= datefin : true))
                    .OrderBy(x => x.cavoirdate).ThenBy(x => x.cavoirnumero).ToList();
                }


                // The list stays null when tickets are ignored. The ticket loop is guarded by the
                // same flag.
                List<cticket> mycticket = null;

                // Only tickets not marked transfere are taken. The date bounds compare the date
                // part only, so a ticket timed 18:00 on the end date is still included.
                if (mydbinit.ignoreticket == false)
                    mycticket = mycontext.ctickets.Where(x => x.clientid == myclient.clientid &&
                        (datedebut != null ? x.cticketdate.Date >= datedebut : true) && (datefin != null ?
                        x.cticketdate.Date <= datefin : true) && x.transfere == false)
                        .OrderBy(x => x.cticketdate).ThenBy(x => x.cticketnumero).ToList();

                // Both remain null unless delivery notes are shown. The loop guard further down
                // tests only mycbl.
                IEnumerable<cbl> mycbl = null;

                IEnumerable<cbr> mycbr = null;


                if (Affichbl == true)
                {
                    // These are deferred queries. mycbl runs for the loop and again for Mytotalbl.
                    // Both stay null when delivery notes are not shown.
                    mycbl = mycontext.cbls
                       .Where(x => x.clientid == myclient.clientid && x.transfere == false &&
                           (datedebut != null ? x.cbldate.Date >= datedebut : true) && (datefin != null ?
                            x.cbldate.Date <= datefin : true))
                       .OrderBy(x => x.cbldate).ThenBy(x => x.cblnumero);


                    // Return notes use the same client, transfere and date filters as delivery
                    // notes, and both queries are always set in the same branch.
                    mycbr = mycontext.cbrs
                       .Where(x => x.clientid == myclient.clientid && x.transfere == false &&
                           (datedebut != null ? x.cbrdate.Date >= datedebut : true) && (datefin != null ?
                            x.cbrdate.Date <= datefin : true))
                       .OrderBy(x => x.cbrdate).ThenBy(x => x.cbrnumero);
                }


                // The query stays deferred: it runs once for the loop below and again for
                // Mytotalreglement.
                IQueryable<creglement> mycreglement = creglement.GetfichesuivedetInfo
                    (mycontext.creglements.Where(x =>
                    x.clientid == myclient.clientid &&
                        (datedebut != null ? x.date.Date >= datedebut : true) && (datefin != null ?
                        x.date.Date <= datefin : true))
                    .OrderBy(x => x.date).ThenBy(x => x.creglementid));



                // This query is not limited to the client. It takes every expense linked to a
                // return note in the date range, and the client filter is applied later through
                // zz.
                IQueryable<depense> mydepense = depense.GetfichesuivedetInfo
                (
                    mycontext.depenses.Where(x => x.cbrid != null && (datedebut != null ?
                    x.date.Date >= datedebut : true) && (datefin != null ? x.date.Date <= datefin : true))
                    .OrderBy(x => x.date).ThenBy(x => x.depenseid)
                );

                // Only expenses of family 11 for this client are selected. They appear as "Credit
                // Client" debits.
                IQueryable<depense> mycontrepassA = depense.GetfichesuivedetInfo
                       (mycontext.depenses.Where(x => x.familledepenseid == 11 && x.clientid == myclient.clientid &&
                        (datedebut != null ? x.date.Date >= datedebut : true) && (datefin != null ?
                        x.date.Date <= datefin : true))
                        .OrderBy(x => x.date).ThenBy(x => x.depenseid));

                // Only expenses whose linked return note belongs to this client are kept. The
                // query runs when the loop enumerates it.
                var zz = mydepense.Where(x => x.cbr.clientid == myclient.clientid);

                // This list is never filled, and it is passed as null to every getdocreglement
                // call.
                List<creglementdet> mycreglementdet = null;

                // m numbers statement rows, n detail lines and o journal entries. Each counter
                // rises in creation order and serves only as the tiebreaker after the date sort,
                // so gaps in a counter change nothing.
                int m = 0;
                int n = 0;
                int o = 0;
                // Only the date part is kept, so documents dated today still count as visible.
                DateTime maxdate = DateTime.Now;
                maxdate = maxdate.Date;

                // maxdate is today, or the end date when that is earlier. Example: end date 31/03
                // with today 15/04 gives 31/03; an end date in the future leaves today.
                if (datefin != null && maxdate > datefin)
                    maxdate = datefin.Value;

                decimal solde = myclient.solde;
                // A single buffer holds the current document's detail lines. Each document loop
                // clears it and refills it.
                ObservableCollection<detreleveclient> _mydetail = new ObservableCollection<detreleveclient>();


                // temp gathers every detail line from all documents, receipts and expenses. It
                // becomes _detreleve2s only after the sort near the end.
                List<detreleveclient> temp = new List<detreleveclient>();
                // The running figure restarts at 0. Only the initial-balance check below can give
                // the opening row a non-zero amount.
                solde = 0;

                // The opening row's date defaults to now, or to the start date when one is set.
                // When there is no start date, this default is overwritten at the end anyway.
                DateTime mydate = DateTime.Now;
                if (datedebut != null)
                    mydate = datedebut.Value;

                // This check reads Selectedclient, not the myclient argument.
                if (Selectedclient.soldeinitial != 0)
                {
                    // The initial balance is used only when there is no start date or when it is
                    // dated on or after the start. Otherwise the opening row shows 0 at the start
                    // date.
                    if (datedebut == null || (Selectedclient.datesoldeinitial.Date >= datedebut))
                    {
                        // The initial-balance date keeps its time of day here, but every sort uses
                        // only the date part. When the start date is earlier than this date,
                        // documents dated in between sort before the opening row.
                        mydate = Selectedclient.datesoldeinitial;
                        solde = Selectedclient.soldeinitial;
                    }
                }


                // The opening row is never added to temp or _journalclt. The detail list and the
                // journal totals therefore exclude the initial balance.
                _detreleves.Add(new detreleveclient
                {
                    priorite = m,
                    detid = 0,
                    docid = "",
                    dateoperation = mydate,
                    designation = "Solde de départ",
                    mode = "",
                    etat = "",
                    typelibelle = "soldedepart",
                    debit = solde,
                    credit = 0,
                    solde = solde,

                    echeance = mydate,
                });

                // The invoice type label is looked up once per invoice and reused for all of that
                // invoice's detail lines.
                string mytypef;

                // Invoices come first and arrive sorted by date, then number. Each one gets a
                // statement row, then detail lines, then a journal entry, in that order, because
                // the journal entry copies the detail lines.
                foreach (var t in mycfactures)
                {
                    m = m + 1;
                    // The remaining amount is rounded to three decimals before the test, so
                    // netapayer 0.0004 shows Réglée and 0.0006 shows Non réglée. isvisible is
                    // false only for documents dated after maxdate, for example an invoice dated
                    // tomorrow when there is no end date.
                    _detreleves.Add(new detreleveclient
                    {
                        priorite = m,
                        detid = t.cfactureid,
                        docid = t.cfacturenumero.ToString(),
                        dateoperation = t.cfacturedate.Date,
                        designation = "Facture",
                        typelibelle = "Facture",
                        mode = "Facture " + getTypeFacture(t.typefactureid),
                        etat = Math.Round(t.netapayer, 3) > 0 ? "Non réglée" : "Réglée",
                        debit = t.totalttc,
                        credit = 0,
                        solde = solde,
                        echeance = t.cfacturedate.Date,
                        isvisible = t.cfacturedate.Date <= maxdate ? true : false,
                    }
                    );

                    // The product lines are read with one query per invoice, filtered by its id.
                    var mydetcfactures = detcfacture.GetProduitInfo(mycontext.detcfactures.Where(x => x.cfactureid == t.cfactureid));
                    // The shared buffer is emptied so it holds only this invoice's lines.
                    _mydetail.Clear();

                    mytypef = getTypeFacture(t.typefactureid);

                    // n keeps counting across all documents, so detail lines from different
                    // documents never share a priority.
                    foreach (detcfacture x in mydetcfactures)
                    {
                        n = n + 1;
                        // punet is the net amount per unit, or 0 when the quantity is 0. For
                        // example, totalttcnet 90 with qte 3 gives 30. pu and remise are copied as
                        // stored.
                        _mydetail.Add(new detreleveclient
                        {
                            priorite = n,
                            detid = t.cfactureid,
                            docid = t.cfacturenumero.ToString(),
                            dateoperation = t.cfacturedate.Date,
                            designation = x.produit.produitlibelle,
                            mode = "Facture " + mytypef,
                            typelibelle = "Facture",
                            pu = x.ttc,
                            remise = x.remise,
                            punet = x.qte != 0 ? x.totalttcnet / x.qte : 0,
                            qte = x.qte,
                            debit = x.totalttcnet,
                            typeid = 0,
                            credit = 0,
                            echeance = t.cfacturedate.Date,
                            isvisible = t.cfacturedate.Date <= maxdate ? true : false
                        });
                    }

                    // _mydetail is reused for every document, so copies are taken before it is
                    // cleared for the next one.
                    temp.AddRange(_mydetail.ToList());

                    o = o + 1;
                    // The journal entry puts the quantity total in debit30 and keeps a separate
                    // list of this document's lines. Clearing _mydetail for the next document
                    // therefore leaves Detecheanciers intact.
                    _journalclt.Add(new echeancier
                    {
                        priorite = o,
                        detid = t.cfactureid,
                        docid = t.cfacturenumero.ToString(),
                        mode = "Facture",
                        debit = t.totalttc,
                        date = t.cfacturedate.Date,
                        debit30 = _mydetail.Sum(x => x.qte),
                        Detecheanciers = _mydetail.ToList()
                    });

                }

                if (mydbinit.ignoreticket == false)
                {
                    // Tickets are numbered after all invoices. On a shared date, an invoice row
                    // therefore sorts before a ticket row.
                    foreach (var t in mycticket)
                    {
                        m = m + 1;
                        // Unlike the other documents, the ticket status tests netapayer without
                        // rounding, so 0.0004 still shows Non réglée.
                        _detreleves.Add(new detreleveclient
                        {
                            priorite = m,
                            detid = t.cticketid,
                            docid = t.cticketnumero.ToString(),
                            dateoperation = t.cticketdate.Date,
                            designation = "Ticket",
                            typelibelle = "Ticket",
                            mode = "Ticket",
                            etat = t.netapayer > 0 ? "Non réglée" : "Réglée",
                            debit = t.totalttc,
                            credit = 0,
                            solde = solde,
                            echeance = t.cticketdate.Date,
                            isvisible = t.cticketdate.Date <= maxdate ? true : false,
                        }
                        );

                        var detctickets = detcticket.GetProduitInfo(mycontext.detctickets.Where(x => x.cticketid == t.cticketid));

                        _mydetail.Clear();

                        foreach (detcticket x in detctickets)
                        {
                            n = n + 1;
                            // Ticket detail lines put the net unit price in pu and set no remise
                            // or punet. A line with totalttcnet 45 and qte 3 gets pu 15.
                            _mydetail.Add(new detreleveclient
                            {
                                priorite = n,
                                detid = t.cticketid,
                                docid = t.cticketnumero.ToString(),
                                dateoperation = t.cticketdate.Date,
                                designation = x.produit.produitlibelle,
                                mode = "Ticket",
                                etat = "Ticket",
                                typelibelle = "Ticket",
                                pu = x.qte != 0 ? x.totalttcnet / x.qte : 0,
                                qte = x.qte,
                                debit = x.totalttcnet,
                                typeid = 0,
                                credit = 0,
                                echeance = t.cticketdate.Date,
                                isvisible = t.cticketdate.Date <= maxdate ? true : false
                            });
                        }

                        temp.AddRange(_mydetail.ToList());

                        o = o + 1;
                        // The ticket journal entry is built like the invoice one, with totalttc as
                        // its debit.
                        _journalclt.Add(new echeancier
                        {

                            priorite = o,
                            detid = t.cticketid,
                            docid = t.cticketnumero.ToString(),
                            mode = "Ticket",
                            debit = t.totalttc,
                            date = t.cticketdate.Date,
                            debit30 = _mydetail.Sum(x => x.qte),
                            Detecheanciers = _mydetail.ToList()
                        });

                    }
                }

                // Credit notes lower the balance. The row and each detail line carry totalttc or
                // totalttcnet as a credit, with debit 0.
                foreach (var t in mycavoir)
                {
                    m = m + 1;
                    // The status uses the masculine forms Réglé and Non réglé and the same
                    // three-decimal rounding as invoices.
                    _detreleves.Add(new detreleveclient
                    {
                        priorite = m,
                        detid = t.cavoirid,
                        docid = t.cavoirnumero.ToString(),
                        dateoperation = t.cavoirdate.Date,
                        designation = "Avoir",
                        typelibelle = "Avoir",
                        mode = "Avoir",
                        etat = Math.Round(t.netapayer, 3) > 0 ? "Non réglé" : "Réglé",
                        debit = 0,
                        credit = t.totalttc,
                        solde = solde,
                        echeance = t.cavoirdate.Date,
                        isvisible = t.cavoirdate.Date <= maxdate ? true : false,
                    }
                    );


                    // As with invoices, each credit note's lines are read with their own query.
                    var detcavoirs = detcavoir.GetProduitInfo(mycontext.detcavoirs.Where(x => x.cavoirid == t.cavoirid));

                    _mydetail.Clear();

                    foreach (detcavoir x in detcavoirs)
                    {
                        n = n + 1;

                        _mydetail.Add(new detreleveclient
                        {
                            priorite = n,
                            detid = t.cavoirid,
                            docid = t.cavoirnumero.ToString(),
                            dateoperation = t.cavoirdate.Date,
                            designation = x.produit.produitlibelle,
                            mode = "Avoir",
                            etat = "Avoir",
                            typelibelle = "Avoir",
                            pu = x.ttc,
                            remise = x.remise,
                            punet = x.qte != 0 ? x.totalttcnet / x.qte : 0,
                            qte = x.qte,
                            debit = 0,
                            credit = x.totalttcnet,
                            typeid = 0,
                            echeance = t.cavoirdate.Date,
                            isvisible = t.cavoirdate.Date <= maxdate ? true : false
                        }
                        );

                    }

                    temp.AddRange(_mydetail.ToList());

                    o = o + 1;
                    // The credit-note journal entry sets only a credit, so it lowers the journal
                    // balance by totalttc.
                    _journalclt.Add(new echeancier
                    {
                        priorite = o,
                        detid = t.cavoirid,
                        docid = t.cavoirnumero.ToString(),
                        mode = "Avoir",
                        credit = t.totalttc,
                        date = t.cavoirdate.Date,
                        debit30 = _mydetail.Sum(x => x.qte),
                        Detecheanciers = _mydetail.ToList()
                    });

                }

                // mycbl is non-null exactly when Affichbl was true, and mycbr is set in the same
                // branch, so testing one covers both.
                if (mycbl != null)
                {
                    // Enumerating mycbl runs its query here. Mytotalbl runs it again further down.
                    foreach (var t in mycbl)
                    {
                        m = m + 1;
                        _detreleves.Add(new detreleveclient
                        {
                            priorite = m,
                            detid = t.cblid,
                            docid = t.cblnumero.ToString(),
                            dateoperation = t.cbldate.Date,
                            designation = "BL",
                            typelibelle = "BL",
                            mode = "BL",
                            etat = Math.Round(t.netapayer, 3) > 0 ? "Non réglée" : "Réglée",
                            debit = t.totalttc,
                            credit = 0,
                            solde = solde,
                            echeance = t.cbldate.Date,
                            isvisible = t.cbldate.Date <= maxdate ? true : false
                        }
                        );

                        // Each delivery note's lines are read with one query filtered by its id.
                        var detcbls = detcbl.GetProduitInfo(mycontext.detcbls.Where(x => x.cblid == t.cblid));
                        _mydetail.Clear();

                        foreach (detcbl x in detcbls)
                        {
                            n = n + 1;
                            _mydetail.Add(new detreleveclient
                            {
                                priorite = n,
                                detid = t.cblid,
                                docid = t.cblnumero.ToString(),
                                dateoperation = t.cbldate.Date,
                                designation = x.produit.produitlibelle,
                                mode = "BL",
                                etat = "BL",
                                typelibelle = "BL",
                                pu = x.ttc,
                                remise = x.remise,
                                punet = x.qte != 0 ? x.totalttcnet / x.qte : 0,
                                qte = x.qte,
                                debit = x.totalttcnet,
                                credit = 0,
                                echeance = t.cbldate.Date,
                                typeid = 0,
                                isvisible = t.cbldate.Date <= maxdate ? true : false
                            }
                            );
                        }

                        temp.AddRange(_mydetail.ToList());

                        o = o + 1;
                        _journalclt.Add(new echeancier
                        {
                            priorite = o,
                            detid = t.cblid,
                            docid = t.cblnumero.ToString(),
                            mode = "BL",
                            debit = t.totalttc,
                            debit30 = _mydetail.Sum(x => x.qte),
                            date = t.cbldate.Date,
                            Detecheanciers = _mydetail.ToList(),
                        });

                    }

                    // Return notes are handled like credit notes: their rows, detail lines and
                    // journal entries are credits with debit 0.
                    foreach (var t in mycbr)
                    {
                        m = m + 1;
                        _detreleves.Add(new detreleveclient
                        {
                            priorite = m,
                            detid = t.cbrid,
                            docid = t.cbrnumero.ToString(),
                            dateoperation = t.cbrdate.Date,
                            designation = "BR",
                            typelibelle = "BR",
                            mode = "BR",
                            etat = Math.Round(t.netapayer, 3) > 0 ? "Non réglée" : "Réglée",
                            credit = t.totalttc,
                            debit = 0,
                            solde = solde,
                            echeance = t.cbrdate.Date,
                            isvisible = t.cbrdate.Date <= maxdate ? true : false
                        }
                        );

                        // Each return note's lines are read with one query filtered by its id.
                        var detcbrs = detcbr.GetProduitInfo(mycontext.detcbrs.Where(x => x.cbrid == t.cbrid));
                        _mydetail.Clear();

                        foreach (detcbr x in detcbrs)
                        {
                            n = n + 1;
                            _mydetail.Add(new detreleveclient
                            {
                                priorite = n,
                                detid = t.cbrid,
                                docid = t.cbrnumero.ToString(),
                                dateoperation = t.cbrdate.Date,
                                designation = x.produit.produitlibelle,
                                mode = "BR",
                                etat = "BR",
                                typelibelle = "BR",
                                pu = x.ttc,
                                remise = x.remise,
                                punet = x.qte != 0 ? x.totalttcnet / x.qte : 0,
                                qte = x.qte,
                                credit = x.totalttcnet,
                                debit = 0,
                                echeance = t.cbrdate.Date,
                                typeid = 0,
                                isvisible = t.cbrdate.Date <= maxdate ? true : false
                            }
                            );
                        }

                        temp.AddRange(_mydetail.ToList());

                        o = o + 1;
                        _journalclt.Add(new echeancier
                        {

                            priorite = o,
                            detid = t.cbrid,
                            docid = t.cbrnumero.ToString(),
                            mode = "BR",
                            credit = t.totalttc,
                            debit30 = _mydetail.Sum(x => x.qte),
                            date = t.cbrdate.Date,
                            Detecheanciers = _mydetail.ToList()
                        });

                    }

                }

                // The receipt query executes here. Each receipt yields a statement row. A
                // non-rebate receipt also yields a detail line and a journal entry, plus
                // withholding rows when montantrs is positive.
                foreach (var x in mycreglement)
                {
                    // m rises once per receipt, and again for its withholding row, so that row
                    // sorts right after the receipt on the same date.
                    m = m + 1;
                    // A rebate line goes only into the statement. It gets no detail line and no
                    // journal entry, and it is credited back only when the status is 4 ("Impayé").
                    if (x.ristourne > 0)
                    {
                        // Status 4 reads Impayé. Otherwise the status is Payé when the échéance is
                        // today or earlier and Echu when it is later, so a rebate due next week
                        // shows Echu.
                        _detreleves.Add(new detreleveclient
                        {
                            priorite = m,
                            detid = x.creglementid,
                            docid = getdocreglement(x, mycreglementdet),
                            dateoperation = x.date.Date,
                            designation = "Ristourne " + x.creglementid.ToString() + " " + x.modereglement.libelle + " " + x.numero,
                            mode = x.modereglement.libelle,
                            typelibelle = "Ristourne",
                            etat = x.statusreglementid != 4 ? (x.echeance.Date <= DateTime.Now.Date ? "Payé" : "Echu") : "Impayé",
                            debit = x.ristourne,
                            credit = x.statusreglementid == 4 ? x.ristourne : 0,
                            solde = solde,
                            echeance = x.echeance.Date,
                            isvisible = x.date.Date <= maxdate ? true : false,
                        });
                    }
                    else
                    {
                        // The credit falls back to montant when montantnet is not positive:
                        // montantnet 0 with montant 500 credits 500. For status 4 the debit is
                        // montantnet, so a returned receipt with montantnet 480 shows debit 480
                        // and credit 480 and leaves the balance unchanged.
                        _detreleves.Add(new detreleveclient
                        {
                            priorite = m,
                            detid = x.creglementid,
                            docid = getdocreglement(x, mycreglementdet),
                            dateoperation = x.date.Date,
                            designation = "Reglement " + x.creglementid.ToString() + " " + x.modereglement.libelle + " " + x.numero,
                            mode = x.modereglement.libelle,
                            typelibelle = "Reglement",
                            etat = x.statusreglementid != 4 ? (x.echeance.Date <= DateTime.Now.Date ? "Payé" : "Echu") : "Impayé",
                            debit = x.statusreglementid == 4 ? x.montantnet : 0,
                            credit = x.montantnet > 0 ? x.montantnet : x.montant,
                            solde = solde,
                            echeance = x.echeance.Date,
                            isvisible = x.date.Date <= maxdate ? true : false,
                        }
                        );

                        // Rebates skip this block, so they never reach the detail list or the
                        // journal.
                        n = n + 1;
                        // The detail line credits montantnet only, with no fallback to montant.
                        // For montantnet 0 and montant 500, it shows credit 0 while the statement
                        // row shows 500.
                        temp.Add(new detreleveclient
                        {
                            priorite = n,
                            detid = x.creglementid,
                            docid = x.creglementid.ToString(),
                            dateoperation = x.date.Date,
                            designation = "Reglement " + x.creglementid.ToString() + " " + x.modereglement.libelle + " " + x.numero,
                            mode = x.modereglement.libelle,
                            typelibelle = "Reglement",
                            etat = x.statusreglementid != 4 ? (x.echeance.Date <= DateTime.Now.Date ? "Payé" : "Echu") : "Impayé",
                            debit = x.statusreglementid == 4 ? x.montantnet : 0,
                            credit = x.montantnet,
                            solde = solde,
                            echeance = x.echeance.Date,
                            typeid = 1,
                            isvisible = x.date.Date <= maxdate ? true : false
                        }
                        );

                        // n rises a second time here. This only leaves a gap, because the counter
                        // is used solely for ordering.
                        n = n + 1;
                        o = o + 1;
                        // The journal line for a receipt has no detail list, so it adds nothing to
                        // debit30.
                        _journalclt.Add(new echeancier
                        {
                            priorite = o,
                            detid = x.creglementid,
                            docid = x.creglementid.ToString(),
                            mode = x.modereglement.libelle,
                            credit = x.montantnet,
                            debit = x.statusreglementid == 4 ? x.montantnet : 0,
                            date = x.date.Date
                        });


                        // A withholding line is produced only for non-rebate receipts with a
                        // positive montantrs. It is credited separately, next to the net receipt.
                        if (x.montantrs > 0)
                        {
                            m = m + 1;
                            // For status 4 the withholding is debited as well as credited, so it
                            // nets to 0 in the balance: montantrs 20 gives debit 20 and credit 20.
                            _detreleves.Add(new detreleveclient
                            {
                                priorite = m,
                                detid = x.creglementid,
                                docid = "",
                                dateoperation = x.date.Date,
                                designation = "Retenue à la source N° " + x.creglementid.ToString(),
                                mode = "RS",
                                typelibelle = "RS",
                                etat = "Retenue",
                                debit = x.statusreglementid == 4 ? x.montantrs : 0,
                                credit = x.montantrs,
                                solde = solde,
                                echeance = x.date.Date,
                                isvisible = x.date.Date <= maxdate ? true : false
                            });

                            n = n + 1;
                            // The detail line uses RS followed by the receipt id as its docid,
                            // while the statement row leaves docid empty.
                            temp.Add(new detreleveclient
                            {
                                priorite = n,
                                detid = x.creglementid,
                                docid = "RS " + x.creglementid.ToString(),
                                dateoperation = x.date.Date,
                                designation = "Retenue à la source N° " + x.creglementid.ToString(),
                                mode = "RS",
                                typelibelle = "RS",
                                etat = "",
                                debit = x.statusreglementid == 4 ? x.montantrs : 0,
                                credit = x.montantrs,
                                solde = solde,
                                echeance = x.date.Date,
                                typeid = 1,
                                isvisible = x.date.Date <= maxdate ? true : false
                            }
                            );

                            o = o + 1;
                            // The withholding journal entry has no debit, so unlike the statement
                            // row it is never reversed for status 4.
                            _journalclt.Add(new echeancier
                            {
                                priorite = o,
                                detid = x.creglementid,
                                docid = "RS " + x.creglementid.ToString(),
                                mode = "Retenue à la source",
                                credit = x.montantrs,
                                date = x.date.Date,
                            });
                        }
                    }
                }



                // zz runs the return-note expense query here, already narrowed to this client.
                foreach (var t in zz)
                {
                    var mylibelle = t.familledepense.libelle;

                    // The label starts from the family name and adds the expense libelle only when
                    // it differs, ignoring case. Example: family "Retour", libelle "retour",
                    // description "Espèces", numero "12" gives "Retour Espèces 12".
                    mylibelle += !string.IsNullOrEmpty(t.libelle) && t.libelle.ToLower() != t.familledepense.libelle.ToLower() ? " " + t.libelle : "";
                    // A description is added when it differs from the libelle. When there is no
                    // libelle, the next line adds the description on its own.
                    mylibelle += !string.IsNullOrEmpty(t.description) && !string.IsNullOrEmpty(t.libelle) && t.description.ToLower() != t.libelle.ToLower() ? " " + t.description : "";
                    mylibelle += !string.IsNullOrEmpty(t.description) && string.IsNullOrEmpty(t.libelle) ? " " + t.description : "";
                    // numero is always appended after a space, so an empty numero leaves a
                    // trailing space.
                    mylibelle += " " + t.numero;

                    m = m + 1;
                    // These expenses raise the balance as a debit of montant. For status 4 the
                    // same montant is also credited, so an unpaid montant of 300 nets to 0.
                    _detreleves.Add(new detreleveclient
                    {
                        priorite = m,
                        detid = t.depenseid,
                        docid = t.depenseid.ToString(),
                        dateoperation = t.date.Date,
                        designation = mylibelle,
                        mode = t.modereglement.libelle,
                        typelibelle = "Retour Argent",
                        etat = t.statusreglementid != 4 ? (t.echeance.Date <= DateTime.Now.Date ? "Payé" : "Echu") : "Impayé",
                        credit = t.statusreglementid == 4 ? t.montant : 0,
                        debit = t.montant,
                        solde = solde,
                        echeance = t.echeance.Date,
                        isvisible = t.date.Date <= maxdate ? true : false,
                    });

                    n = n + 1;
                    // The detail line repeats the statement row's amounts and label, with typeid 1
                    // like the receipt lines.
                    temp.Add(new detreleveclient
                    {
                        priorite = n,
                        detid = t.depenseid,
                        docid = t.depenseid.ToString(),
                        dateoperation = t.date.Date,
                        designation = mylibelle,
                        mode = t.modereglement.libelle,
                        typelibelle = "Retour Argent",
                        etat = t.statusreglementid != 4 ? (t.echeance.Date <= DateTime.Now.Date ? "Payé" : "Echu") : "Impayé",
                        credit = t.statusreglementid == 4 ? t.montant : 0,
                        debit = t.montant,
                        solde = solde,
                        echeance = t.echeance.Date,
                        typeid = 1,
                        isvisible = t.date.Date <= maxdate ? true : false
                    }
                    );

                    n = n + 1;
                    o = o + 1;
                    // The journal entry uses the same debit and credit as the statement row.
                    _journalclt.Add(new echeancier
                    {
                        priorite = o,
                        detid = t.depenseid,
                        docid = t.depenseid.ToString(),
                        mode = t.modereglement.libelle,
                        debit = t.montant,
                        credit = t.statusreglementid == 4 ? t.montant : 0,
                        date = t.date.Date
                    });
                }

                // Family-11 expenses are filtered on their own clientid, not through a return
                // note. An expense that also matches zz appears in both loops.
                foreach (var t in mycontrepassA)
                {
                    m = m + 1;

                    // The label follows the same rules as for return-note expenses.
                    var mylibelle = t.familledepense.libelle;

                    mylibelle += !string.IsNullOrEmpty(t.libelle) && t.libelle.ToLower() != t.familledepense.libelle.ToLower() ? " " + t.libelle : "";
                    mylibelle += !string.IsNullOrEmpty(t.description) && !string.IsNullOrEmpty(t.libelle) && t.description.ToLower() != t.libelle.ToLower() ? " " + t.description : "";
                    mylibelle += !string.IsNullOrEmpty(t.description) && string.IsNullOrEmpty(t.libelle) ? " " + t.description : "";
                    mylibelle += " " + t.numero;

                    // Like the return-note expenses, these are debited by montant and credited
                    // back only for status 4.
                    _detreleves.Add(new detreleveclient
                    {
                        priorite = m,
                        detid = t.depenseid,
                        docid = t.depenseid.ToString(),
                        dateoperation = t.date.Date,
                        designation = mylibelle,
                        mode = t.modereglement.libelle,
                        typelibelle = "Credit Client",
                        etat = t.statusreglementid != 4 ? (t.echeance.Date <= DateTime.Now.Date ? "Payé" : "Echu") : "Impayé",
                        credit = t.statusreglementid == 4 ? t.montant : 0,
                        debit = t.montant,
                        solde = solde,
                        echeance = t.echeance.Date,
                        isvisible = t.date.Date <= maxdate ? true : false
                    }
                    );

                    n = n + 1;
                    temp.Add(new detreleveclient
                    {
                        priorite = n,
                        detid = t.depenseid,
                        docid = t.depenseid.ToString(),
                        dateoperation = t.date.Date,
                        designation = mylibelle,
                        mode = t.modereglement.libelle,
                        typelibelle = "Credit Client",
                        etat = t.statusreglementid != 4 ? (t.echeance.Date <= DateTime.Now.Date ? "Payé" : "Echu") : "Impayé",
                        credit = t.statusreglementid == 4 ? t.montant : 0,
                        debit = t.montant,
                        solde = solde,
                        echeance = t.echeance.Date,
                        typeid = 1,
                        isvisible = t.date.Date <= maxdate ? true : false
                    }
                    );

                    n = n + 1;
                    o = o + 1;
                    // The journal mode joins the family label and the payment-mode label with no
                    // separator between them.
                    _journalclt.Add(new echeancier
                    {
                        priorite = o,
                        detid = t.depenseid,
                        docid = t.depenseid.ToString(),
                        mode = t.familledepense.libelle + t.modereglement.libelle,
                        credit = t.statusreglementid == 4 ? t.montant : 0,
                        debit = t.montant,
                        date = t.date.Date
                    });
                }

                //mise à jour solde de départ
                detreleveclient premier = _detreleves.OrderBy(x => x.dateoperation).FirstOrDefault();
                // The opening-balance row is the one added first with priorite 0. Every document
                // loop increments m before adding, so no other statement row gets 0.
                detreleveclient mysoldedepart = _detreleves.Where(x => x.priorite == 0).FirstOrDefault();

                // The opening row always exists here, because it was added before any document
                // loop.
                if (mysoldedepart != null)
                {
                    // Nothing after the initial-balance check changes solde, so this is either the
                    // client's initial balance or 0.
                    mysoldedepart.debit = solde;

                    // With a start date, the opening row keeps the start date or the
                    // initial-balance date chosen earlier.
                    if (datedebut == null)
                    {
                        // With no start date, the opening row moves to the earliest dated line.
                        // That line may be the opening row itself, for example when the statement
                        // has no other lines.
                        mysoldedepart.dateoperation = premier.dateoperation;
                        // Both dates come from the earliest row, so the opening row, with priority
                        // 0, sorts first on that day.
                        mysoldedepart.echeance = premier.dateoperation;
                    }
                }


                // The closing row is dated maxdate. When documents are dated after today, it
                // therefore appears before them.
                m = m + 1;
                _detreleves.Add(new detreleveclient
                {
                    priorite = m,
                    detid = 0,
                    docid = "",
                    dateoperation = maxdate,
                    designation = "Solde Final",
                    typelibelle = "soldefinal",
                    mode = "",
                    etat = "",
                    debit = 0,
                    credit = 0,
                    solde = 0,
                    echeance = maxdate,
                }
                );

                // Detail lines are ordered by date, then by the shared counter n. Within one day
                // they therefore keep the order of the loops: invoices, tickets, credit notes,
                // delivery notes, return notes, receipts, then expenses.
                _detreleve2s = new ObservableCollection<detreleveclient>(temp.OrderBy(x => x.dateoperation.Date).ThenBy(x => x.priorite));

                // o rises once more so the Total row has a priority above every journal entry.
                n = n + 1;
                o = o + 1;

                decimal totaldebit30 = 0;
                decimal totaldebit = 0;
                decimal totalcredit = 0;


                // These sums are taken before the Total row is added. They cover only document,
                // receipt and expense entries, because the opening balance never enters the
                // journal.
                totaldebit = _journalclt.Sum(x => x.debit);
                totalcredit = _journalclt.Sum(x => x.credit);

                // debit30 adds up the quantities of every document's lines. Receipts, withholdings
                // and expenses add 0.
                totaldebit30 = _journalclt.Sum(x => x.debit30);

                // Total's solde is debit minus credit: debit 1000 and credit 600 give 400.
                _journalclt.Add(new echeancier
                {
                    priorite = o,
                    detid = 0,
                    docid = "Total",
                    date = maxdate,
                    libelle = "Total",
                    mode = "",
                    debit30 = totaldebit30,
                    debit = totaldebit,
                    credit = totalcredit,
                    solde = totaldebit - totalcredit
                }
                );

                // The Total row is dated maxdate and carries the highest o, so it sorts after
                // every journal row dated on or before maxdate. Rows dated later sort after it.
                _journalclt = new ObservableCollection<echeancier>(_journalclt.OrderBy(x => x.date.Date).ThenBy(x => x.priorite));

                // "Solde Final" is dated maxdate with the highest m, so it comes after same-day
                // lines. Its balance is filled by the loop below, because its own debit and credit
                // are 0.
                _detreleves = new ObservableCollection<detreleveclient>(_detreleves.OrderBy(x => x.dateoperation.Date).ThenBy(x => x.priorite));

                // myg accumulates debit minus credit in sorted order.
                decimal myg = 0;

                foreach (var t in _journalclt)
                {
                    // The running balance is computed only here, after sorting, so the solde
                    // values set while building the lines are replaced. Example: opening debit
                    // 100, invoice debit 250, receipt credit 200 give balances 100, 350, 150.
                    myg += t.debit - t.credit;

                    // The Total row shows its own debit minus credit, not the cumulative figure.
                    // Its amounts are still added into myg, so any journal row sorted after it
                    // continues from a total that includes them.
                    if (t.docid == "Total")
                        t.solde = t.debit - t.credit;
                    else
                        t.solde = myg;
                }

                // The statement balance restarts at 0 and is computed separately, because it
                // includes the opening row, which the journal lacks.
                myg = 0;

                // Lines dated after maxdate still enter this balance; isvisible only flags them
                // for display.
                foreach (var t in _detreleves)
                {
                    // The opening row's debit starts the running total. The Solde Final row, whose
                    // own amounts are 0, receives the balance of every row sorted before it.
                    myg += t.debit - t.credit;
                    t.solde = myg;
                }

                // Both collections were replaced by new sorted instances, so bindings are told to
                // read them again.
                RaisePropertyChanged("Detreleves");
                RaisePropertyChanged("Detreleve2s");

                // The invoice total, like the credit-note total, comes from the loaded list and is
                // 0 when that list is empty.
                Mytotalfacture = mycfactures.Sum(x => x.totalttc);
                // The delivery-note query runs a second time here. When delivery notes are hidden,
                // the total is 0.
                Mytotalbl = mycbl != null ? mycbl.Sum(x => x.totalttc) : 0;
                // This total counts receipts of every status except 4 and uses the gross montant.
                // It can therefore differ from the credits shown on the statement.
                Mytotalreglement = mycreglement.Where(x => x.statusreglementid != 4).Sum(x => x.montant);
                Mytotalavoir = mycavoir.Sum(x => x.totalttc);
                // Mysoldefinal is the last running balance, which includes rows dated after
                // maxdate. It can therefore differ from the Solde Final row: with a closing row at
                // 500 and a later invoice of 100, it is 600.
                Mysoldefinal = myg;
                // The échéance is read from Selectedclient, not from myclient.
                Myecheance = Selectedclient.echeance;

                // Notifications are raised for these totals only.
                RaisePropertyChanged("Mytotalfacture");
                RaisePropertyChanged("Mytotalbl");
                RaisePropertyChanged("Mytotalreglement");
                RaisePropertyChanged("Mysoldefinal");
                RaisePropertyChanged("Myecheance");


                // The documents list is rebuilt only after every total has been published.
                remplir_doc(selectedclient);
            }
            catch (Exception ex)
            {
                //afficher l'erreur
                MessageBox.Show(ex.Message);
            }

            // This return is reached both on success and after a caught exception. In the second
            // case, _detreleves holds whatever was built, possibly not yet sorted.
            return _detreleves;
        }
    }
}
