/*
 * Builds a customer statement for the grid. It works out an opening balance, loads the client's
 * invoices, tickets, credit notes, BLs, BRs, payments and expense entries inside the optional
 * datedebut/datefin window, and turns each into a detreleveclient row. It then sorts the rows by
 * day and insertion rank and runs a cumulative balance down them. The combomode selection and the
 * mydbinit flags decide which document kinds are queried. The shared datedebut field may be moved
 * forward during the run and is put back before returning, and the total properties and
 * gridControl0 are refreshed from the same pass.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Mail;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Data;
using DevExpress.Mvvm.UI;
using DevExpress.Xpf.Core.ConditionalFormatting;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DsxGridCtrl;
using Microsoft.EntityFrameworkCore;
using Galvalia.Model;

namespace Galvalia
{ 
    /// <summary>
    /// Logique d'interaction pour releveclientmultipleView.xaml
    /// </summary>
    public partial class releveclientmultipleView : UserControl, INotifyPropertyChanged
    {
        #region Methode Private

        /// <summary>
        /// Returns the statement rows for myclient, built in _detreleves. On any exception the
        /// error is shown in a message box and whatever rows were already added are still returned.
        /// </summary>
        private ObservableCollection<detreleveclient> remplir_releve(client myclient)
        {
            // datedebut can be overwritten by the opening-balance logic below so that the queries
            // start at the initial balance date. The user's entry is kept here and written back
            // before returning.
            var datedebutsaisie = datedebut;
            try
            {
                // Index 0 or 1 (or -1 when nothing is selected) loads invoices and credit notes.
                // Index 0 or 2 loads BLs and BRs. Payments and expense entries are loaded whatever
                // the index.
                var check_facture = combomode.SelectedIndex <= 1; ;
                var check_reglement = combomode.SelectedIndex == 0 || combomode.SelectedIndex == 2;
                Detreleves = new ObservableCollection<detreleveclient>();
                RaisePropertyChanged("Mytitle");
                // Without a start date and without an initial balance, these defaults stay as now
                // and 0. The starting row's date is then moved to the earliest row after the lists
                // are built.
                DateTime ladatereference = DateTime.Now;
                decimal lamontant = 0;
                if (Selectedclient.soldeinitial != 0)
                {
                    // The initial balance falls inside the window, so it becomes the opening
                    // amount and the window start is pulled forward to its date. For example,
                    // start 1 Jan and initial balance 500 on 15 Mar gives opening 500 on 15 Mar,
                    // and documents from 1 Jan to 14 Mar are left out.
                    if (datedebut != null && Selectedclient.datesoldeinitial.Date >= datedebut)
                    {
                        ladatereference = Selectedclient.datesoldeinitial;
                        lamontant = Selectedclient.soldeinitial;
                        datedebut = ladatereference.Date;
                    }
                    else
                    {
                        // The initial balance predates the window start, so calculsoldedepart
                        // derives the opening amount at datedebut from that balance and its date.
                        if (datedebut != null)
                        {
                            ladatereference = datedebut.Value;
                            lamontant = calculsoldedepart(myclient.clientid, ladatereference, Selectedclient.soldeinitial, Selectedclient.datesoldeinitial.Date);
                        }
                        else
                        {
                            // No start date: the statement opens at the initial balance date, and
                            // datedebut is set to it so that every query below starts there too.
                            ladatereference = Selectedclient.datesoldeinitial.Date;
                            lamontant = Selectedclient.soldeinitial;
                            datedebut = ladatereference;
                        }
                    }
                }
                else
                {
                    // No initial balance: with a start date the opening amount comes from
                    // calculsoldedepart. Without one it stays 0.
                    if (datedebut != null)
                    {
                        ladatereference = datedebut.Value;
                        lamontant = calculsoldedepart(myclient.clientid, ladatereference);
                    }
                }

                var myfactures = new List<cfacture>();
                var myavoirs = new List<cavoir>();
                if (check_facture)
                {
                    // Each query keeps the client's rows and applies a date bound only when that
                    // bound is set; a null bound turns its test into true. Invoices and credit
                    // notes are also skipped entirely when mydbinit.cfacturefictif is set.
                    if (!mydbinit.cfacturefictif)
                        myfactures = mycontext.cfactures.AsNoTracking().Where(x => x.clientid == myclient.clientid && (datedebut != null ? x.cfacturedate.Date >= datedebut : true) && (datefin != null ? x.cfacturedate.Date <= datefin : true)).OrderBy(x => x.cfacturedate).ThenBy(x => x.cfacturenumero).ToList();
                    if (!mydbinit.cfacturefictif)
                        myavoirs = mycontext.cavoirs.AsNoTracking().Where(x => x.clientid == myclient.clientid && (datedebut != null ? x.cavoirdate.Date >= datedebut : true) && (datefin != null ? x.cavoirdate.Date <= datefin : true)).OrderBy(x => x.cavoirdate).ThenBy(x => x.cavoirnumero).ToList();
                }
                var mytickets = new List<cticket>();
                // Tickets flagged transfere are excluded, as are BLs and BRs below.
                if (!mydbinit.ignoreticket)
                    mytickets = mycontext.ctickets.AsNoTracking().Where(x => x.clientid == myclient.clientid && (datedebut != null ? x.cticketdate.Date >= datedebut : true) && x.transfere == false && (datefin != null ? x.cticketdate.Date <= datefin : true)).OrderBy(x => x.cticketdate).ThenBy(x => x.cticketnumero).ToList();
                // These stay null when BLs and BRs are not requested. The row loops and the BL
                // total check for null.
                IEnumerable<cbl> mybls = null;
                IEnumerable<cbr> mybrs = null;
                if (check_reglement)
                {
                    mybls = mycontext.cbls.AsNoTracking().Where(x => x.clientid == myclient.clientid && x.transfere == false && (datedebut != null ? x.cbldate.Date >= datedebut : true) && (datefin != null ? x.cbldate.Date <= datefin : true)).OrderBy(x => x.cbldate).ThenBy(x => x.cblnumero).ToList();
                    mybrs = mycontext.cbrs.AsNoTracking().Where(x => x.clientid == myclient.clientid && x.transfere == false && (datedebut != null ? x.cbrdate.Date >= datedebut : true) && (datefin != null ? x.cbrdate.Date <= datefin : true)).OrderBy(x => x.cbrdate).ThenBy(x => x.cbrnumero).ToList();
                }
                var myreglements = creglement.GetfichesuivedetInfo(mycontext.creglements.AsNoTracking().Where(x => x.clientid == myclient.clientid && (datedebut != null ? x.date.Date >= datedebut : true) && (datefin != null ? x.date.Date <= datefin : true)).OrderBy(x => x.date).ThenBy(x => x.creglementid)).ToList();
                // This query is not limited to the client: it takes every expense entry linked to
                // a BR in the window. The client filter is applied in memory at mydepenses2.
                var mydepenses0 = depense.GetfichesuivedetInfo(mycontext.depenses.AsNoTracking().Where(x => x.cbrid != null && (datedebut != null ? x.date.Date >= datedebut : true) && (datefin != null ? x.date.Date <= datefin : true)).OrderBy(x => x.date).ThenBy(x => x.depenseid), null).ToList();
                // Expense entries of family 11 for this client, listed below as "Credit Client"
                // rows.
                var mydepenses = depense.GetfichesuivedetInfo(mycontext.depenses.AsNoTracking().Where(x => x.familledepenseid == 11 && x.clientid == myclient.clientid && (datedebut != null ? x.date.Date >= datedebut : true) && (datefin != null ? x.date.Date <= datefin : true)).OrderBy(x => x.date).ThenBy(x => x.depenseid), null).ToList();
                var mydepenses2 = mydepenses0.Where(x => x.clientid == myclient.clientid);
                // Passed as null to getdocreglement for each payment.
                List<creglementdet> lesdetreglements = null;
                // Insertion rank. It breaks ties between rows on the same day after sorting, so
                // within a day the order is: starting row (0), invoices, tickets, credit notes,
                // BLs, BRs, payments, expenses.
                var priorite = 0;
                // Never changed, so the closing row starts with debit 0 and adds nothing to the
                // running balance when it is reached.
                decimal lesolde = 0;

                // Cut-off for visibility: today, or datefin when that is earlier. Rows dated after
                // it get isvisible false, and the closing row is dated on it.
                DateTime madate = DateTime.Now.Date;

                if (datefin != null)
                {
                    if (madate > datefin)
                        madate = datefin.Value;
                }

                #region

                // Starting row with rank 0, so it sorts first on its day. Its debit carries the
                // opening amount into the running balance.
                _detreleves.Add(new detreleveclient()
                {
                    priorite = priorite,
                    detid = 0,
                    docid = "",
                    dateoperation = ladatereference,
                    designation = "Solde de départ",
                    mode = "",
                    etat = "",
                    typelibelle = "soldedepart",
                    debit = lamontant,
                    credit = 0,
                    solde = lamontant,
                    echeance = ladatereference,
                });
                // Invoices are debits. A remaining netapayer above 0.1 in absolute value marks one
                // unpaid; tickets, BLs and BRs use the same tolerance.
                foreach (var facture in myfactures)
                {
                    priorite += 1;
                    _detreleves.Add(new detreleveclient()
                    {
                        priorite = priorite,
                        detid = facture.cfactureid,
                        docid = facture.cfacturenumero.ToString(),
                        dateoperation = facture.cfacturedate.Date,
                        designation = "Facture",
                        typelibelle = "Facture",
                        mode = "Facture " + getTypeFacture(facture.typefactureid),
                        etat = Math.Abs(facture.netapayer) > 0.1m ? "Non réglée" : "Réglée",
                        debit = facture.totalttc,
                        credit = 0,
                        solde = lamontant,
                        echeance = facture.cfacturedate.Date,
                        isvisible = facture.cfacturedate.Date <= madate ? true : false
                    });
                }
                if (!mydbinit.ignoreticket)
                    foreach (var ticket in mytickets)
                    {
                        priorite += 1;
                        _detreleves.Add(new detreleveclient()
                        {
                            priorite = priorite,
                            detid = ticket.cticketid,
                            docid = ticket.cticketnumero.ToString(),
                            dateoperation = ticket.cticketdate.Date,
                            designation = "Ticket",
                            mode = "Ticket",
                            typelibelle = "Ticket",
                            etat = Math.Abs(ticket.netapayer) > 0.1m ? "Non réglée" : "Réglée",
                            debit = ticket.totalttc,
                            credit = 0,
                            solde = lamontant,
                            echeance = ticket.cticketdate.Date,
                            isvisible = ticket.cticketdate.Date <= madate ? true : false
                        });
                    }
                // Credit notes are credits. One counts as settled once netapayer rounded to 3
                // decimals is 0 or less.
                foreach (var avoir in myavoirs)
                {
                    priorite += 1;
                    _detreleves.Add(new detreleveclient()
                    {
                        priorite = priorite,
                        detid = avoir.cavoirid,
                        docid = avoir.cavoirnumero.ToString(),
                        dateoperation = avoir.cavoirdate.Date,
                        designation = "Avoir",
                        mode = "Avoir",
                        typelibelle = "Avoir",
                        etat = Decimal.Round(avoir.netapayer, 3) > 0 ? "Non réglé" : "Réglé",
                        debit = 0,
                        credit = avoir.totalttc,
                        solde = lamontant,
                        echeance = avoir.cavoirdate.Date,
                        isvisible = avoir.cavoirdate.Date <= madate ? true : false
                    });
                }
                if (mybls != null)
                    foreach (var bl in mybls)
                    {
                        priorite += 1;
                        _detreleves.Add(new detreleveclient()
                        {
                            priorite = priorite,
                            detid = bl.cblid,
                            docid = bl.cblnumero.ToString(),
                            dateoperation = bl.cbldate.Date,
                            designation = "BL",
                            mode = "BL",
                            typelibelle = "BL",
                            etat = Math.Abs(bl.netapayer) > 0.1m ? "Non réglée" : "Réglée",
                            debit = bl.totalttc,
                            credit = 0,
                            solde = lamontant,
                            echeance = bl.cbldate.Date,
                            isvisible = bl.cbldate.Date <= madate ? true : false
                        });
                    }
                // BRs go on the credit side, opposite to BLs.
                if (mybrs != null)
                    foreach (var br in mybrs)
                    {
                        priorite += 1;
                        _detreleves.Add(new detreleveclient()
                        {
                            priorite = priorite,
                            detid = br.cbrid,
                            docid = br.cbrnumero.ToString(),
                            dateoperation = br.cbrdate.Date,
                            designation = "BR",
                            mode = "BR",
                            typelibelle = "BR",
                            etat = Math.Abs(br.netapayer) > 0.1m ? "Non réglée" : "Réglée",
                            credit = br.totalttc,
                            debit = 0,
                            solde = lamontant,
                            echeance = br.cbrdate.Date,
                            isvisible = br.cbrdate.Date <= madate ? true : false
                        });
                    }
                foreach (var reglement in myreglements)
                {
                    priorite += 1;
                    // Any returned document text is put on its own line under the payment
                    // designation.
                    var mydocreglement = getdocreglement(reglement, lesdetreglements);
                    if (mydocreglement != null && mydocreglement != "")
                    {
                        mydocreglement = " \r\n" + mydocreglement;
                    }
                    // A payment carrying a ristourne becomes a debit row for that amount. With
                    // statusreglementid 4 the same amount is also credited, so the row nets to
                    // zero.
                    if (reglement.ristourne > 0)
                    {
                        _detreleves.Add(new detreleveclient()
                        {
                            priorite = priorite,
                            detid = reglement.creglementid,
                            docid = reglement.creglementid.ToString(),
                            dateoperation = reglement.date.Date,
                            designation = "Ristourne " + reglement.modereglement.libelle + " " + reglement.numero + mydocreglement,
                            mode = reglement.modereglement.libelle,
                            typelibelle = "Ristourne",
                            etat = reglement.statusreglementid != 4 ? reglement.echeance.Date <= DateTime.Now.Date ? "Payé" : "Echu" : "Impayé",
                            debit = reglement.ristourne,
                            credit = reglement.statusreglementid == 4 ? reglement.ristourne : 0,
                            solde = lamontant,
                            echeance = reglement.echeance.Date,
                            isvisible = reglement.date.Date <= madate ? true : false
                        });
                    }
                    else
                    {
                        _detreleves.Add(new detreleveclient()
                        {
                            priorite = priorite,
                            detid = reglement.creglementid,
                            docid = reglement.creglementid.ToString(),
                            dateoperation = reglement.date.Date,
                            designation = "Reglement " + reglement.modereglement.libelle + " " + reglement.numero + mydocreglement,
                            mode = reglement.modereglement.libelle,
                            typelibelle = "Reglement",
                            etat = reglement.statusreglementid != 4 ? reglement.echeance.Date <= DateTime.Now.Date ? "Payé" : "Echu" : "Impayé",
                            debit = reglement.statusreglementid == 4 ? reglement.montantnet : 0,
                            credit = reglement.montantnet > 0 ? reglement.montantnet : reglement.montant,
                            solde = lamontant,
                            echeance = reglement.echeance.Date,
                            isvisible = reglement.date.Date <= madate ? true : false
                        });
                        // Withholding tax gets a separate credit row with its own rank right after
                        // its payment. It is likewise offset by a debit when the payment has
                        // status 4.
                        if (reglement.montantrs > 0)
                        {
                            priorite += 1;
                            _detreleves.Add(new detreleveclient()
                            {
                                priorite = priorite,
                                detid = reglement.creglementid,
                                docid = reglement.creglementid.ToString(),
                                dateoperation = reglement.date.Date,
                                designation = "Retenue à la source ",
                                mode = "RS",
                                typelibelle = "RS",
                                etat = "Retenue",
                                debit = reglement.statusreglementid == 4 ? reglement.montantrs : 0,
                                credit = reglement.montantrs,
                                solde = lamontant,
                                echeance = reglement.date.Date,
                                isvisible = reglement.date.Date <= madate ? true : false
                            });
                        }
                    }
                }
                // Client expense entries tied to a BR are debits, offset by an equal credit when
                // status is 4.
                foreach (var depense in mydepenses2)
                {
                    var mydesignation = depense.familledepense.libelle;
                    // The designation starts from the family label. The entry label is added only
                    // if it differs case-insensitively. The description is added if it differs
                    // from the label, or on its own when there is no label. The number comes last.
                    // For example, family "Avance", label "avance", description "Chèque", number
                    // 12 gives "Avance Chèque 12".
                    mydesignation += !string.IsNullOrEmpty(depense.libelle) && depense.libelle.ToLower() != depense.familledepense.libelle.ToLower() ? " " + depense.libelle : "";
                    mydesignation += !string.IsNullOrEmpty(depense.description) && !string.IsNullOrEmpty(depense.libelle) && depense.description.ToLower() != depense.libelle.ToLower() ? " " + depense.description : "";
                    mydesignation += !string.IsNullOrEmpty(depense.description) && string.IsNullOrEmpty(depense.libelle) ? " " + depense.description : "";
                    mydesignation += " " + depense.numero;
                    priorite += 1;
                    _detreleves.Add(new detreleveclient()
                    {
                        priorite = priorite,
                        detid = depense.depenseid,
                        docid = depense.depenseid.ToString(),
                        dateoperation = depense.date.Date,
                        designation = mydesignation,
                        mode = depense.modereglement.libelle,
                        typelibelle = "Retour Argent",
                        etat = depense.statusreglementid != 4 ? depense.echeance.Date <= DateTime.Now.Date ? "Payé" : "Echu" : "Impayé",
                        credit = depense.statusreglementid == 4 ? depense.montant : 0,
                        debit = depense.montant,
                        solde = lamontant,
                        echeance = depense.echeance.Date,
                        isvisible = depense.date.Date <= madate ? true : false
                    });
                }
                // Same row shape as above, labelled "Credit Client".
                foreach (var depense in mydepenses)
                {
                    priorite += 1;
                    var mydesignation = depense.familledepense.libelle;
                    mydesignation += !string.IsNullOrEmpty(depense.libelle) && depense.libelle.ToLower() != depense.familledepense.libelle.ToLower() ? " " + depense.libelle : "";
                    mydesignation += !string.IsNullOrEmpty(depense.description) && !string.IsNullOrEmpty(depense.libelle) && depense.description.ToLower() != depense.libelle.ToLower() ? " " + depense.description : "";
                    mydesignation += !string.IsNullOrEmpty(depense.description) && string.IsNullOrEmpty(depense.libelle) ? " " + depense.description : "";
                    mydesignation += " " + depense.numero;
                    _detreleves.Add(new detreleveclient()
                    {
                        priorite = priorite,
                        detid = depense.depenseid,
                        docid = depense.depenseid.ToString(),
                        dateoperation = depense.date.Date,
                        designation = mydesignation,
                        mode = depense.modereglement.libelle,
                        typelibelle = "Credit Client",
                        etat = depense.statusreglementid != 4 ? depense.echeance.Date <= DateTime.Now.Date ? "Payé" : "Echu" : "Impayé",
                        credit = depense.statusreglementid == 4 ? depense.montant : 0,
                        debit = depense.montant,
                        solde = lamontant,
                        echeance = depense.echeance.Date,
                        isvisible = depense.date.Date <= madate ? true : false
                    });
                }

                // Earliest row by date. The starting row is itself in the list, so this is never
                // null when solde_depart is found.
                var solde1 = _detreleves.OrderBy(x => x.dateoperation).FirstOrDefault();
                var solde_depart = _detreleves.Where(x => x.priorite == 0).FirstOrDefault();
                if (solde_depart != null)
                {
                    solde_depart.debit = lamontant;
                    // datedebut is still null here only when there was no initial balance and no
                    // start date. In that case the starting row, dated now, is moved back to the
                    // earliest row's date.
                    if (datedebut == null)
                    {
                        solde_depart.dateoperation = solde1.dateoperation;
                        solde_depart.echeance = solde1.dateoperation;
                    }
                }
                priorite += 1;
                // Closing row with the highest rank, so it sorts after every other row dated on
                // madate. Rows dated after madate still sort after it.
                _detreleves.Add(new detreleveclient()
                {
                    priorite = priorite,
                    detid = 0,
                    docid = "",
                    dateoperation = madate,
                    designation = "Solde Période",
                    typelibelle = "soldefinal",
                    mode = "",
                    etat = "",
                    debit = lesolde,
                    credit = 0,
                    solde = lesolde,
                    echeance = madate
                });
                // Replaces the list with a new collection ordered by calendar day, then by
                // insertion rank. The time part is ignored, so a starting row stamped with the
                // current time still sorts first on its day.
                _detreleves = new ObservableCollection<detreleveclient>(_detreleves.OrderBy(x => x.dateoperation.Date).ThenBy(x => x.priorite));
                decimal solde = 0;
                // Running balance = previous + debit - credit. For example, opening 500, invoice
                // 1200 and payment 1000 give 500, 1700 and 700.
                foreach (var element in _detreleves)
                {
                    solde = solde + element.debit - element.credit;
                    element.solde = solde;
                    // The closing row's balance is taken before its debit and credit are replaced.
                    // The replacements are the totals of all other rows, including any dated after
                    // madate.
                    if (element.typelibelle == "soldefinal")
                    {                        
                        element.debit = _detreleves.Where(x => x.typelibelle != "soldefinal").Sum(x => x.debit);
                        element.credit = _detreleves.Where(x => x.typelibelle != "soldefinal").Sum(x => x.credit);
                    }
                }
                #endregion
                // _detreleves was replaced by a new collection at the sort step, so the bound list
                // is announced again by name.
                RaisePropertyChanged("Detreleves");
                // Totals cover only the lists that were loaded, so a kind that was skipped adds 0.
                // Tickets and BRs are not totalled.
                Mytotalfacture = myfactures.Sum(x => x.totalttc);
                if(mybls!=null)
                    Mytotalbl = mybls.Sum(x => x.totalttc);
                else
                    Mytotalbl = 0;
                // Unpaid payments (status 4) are excluded. The gross montant is summed, not
                // montantnet.
                Mytotalreglement = myreglements.Where(x => x.statusreglementid != 4).Sum(x => x.montant);
                Mytotalavoir = myavoirs.Sum(x => x.totalttc);
                // Balance after the last row, which includes rows dated after madate; the closing
                // row's own balance stops at madate.
                Mysoldefinal = solde;
                Myecheance = Selectedclient.echeance;
                gridControl0.RefreshData();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            // Runs after the catch as well, so the user's start date is put back even when
            // building failed.
            datedebut = datedebutsaisie;
            return _detreleves;
        }
        #endregion
    }    
    
}
