/*
 * Builds the rows of a client statement from the EF Core context: for one client it loads
 * factures, avoirs, tickets, commandes, BL and BR, turns each into an echeancier row and publishes
 * the rows through _journaldoc. Affichfacture and mydbinit.cfacturefictif decide whether factures
 * and avoirs are loaded, and Affichbl decides whether BL and BR are loaded. Every query shares the
 * optional lower bound datedebut. Rows are numbered in the order they are added and flagged
 * visible up to a cutoff derived from datefin. They are then re-sorted by date and announced with
 * a journaldoc change notification so bound views refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Mvvm;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using Microsoft.EntityFrameworkCore;
using Galvalia.Model;
using System.Collections.ObjectModel;
using Galvalia.Views;
using Microsoft.Web.WebView2.Wpf;
using System.Net.Mail;

namespace Galvalia.ViewModels
{
    public partial class releveclientViewModel : ViewModelBase // viewmodel imprimer releve client
    {
        /// <summary>
        /// Reads mycontext, datedebut, datefin and the display flags as they are at call time, so
        /// these must be set before calling.
        /// </summary>
        void remplir_doc(client myclient)
        {
            // Any exception from the queries or the row mapping goes to the empty catch, so the
            // method returns without the notification at the end and the view keeps the list as it
            // stood.
            try
            {
                // Empties the current instance before refilling it; the sorted copy made at the
                // end then replaces it.
                _journaldoc.Clear();
                var factures = new List<cfacture>();
                var avoirs = new List<cavoir>();
                // When Affichfacture is false, factures and avoirs stay empty lists, so their
                // loops below add nothing.
                if (Affichfacture)
                {
                    if (!mydbinit.cfacturefictif)
                    {
                        // A null datedebut makes the ternary yield true, which removes the lower
                        // bound. Only date parts are compared, so a document at any time on
                        // datedebut is included. ToList runs the query immediately.
                        factures = mycontext.cfactures
                        .Where(x => x.clientid == myclient.clientid && (datedebut != null ? x.cfacturedate.Date >= datedebut : true))
                        .OrderBy(x => x.cfacturedate)
                        .ThenBy(x => x.cfacturenumero).ToList();
                    }
                    if (!mydbinit.cfacturefictif)
                    {
                        avoirs = mycontext.cavoirs
                        .Where(x => x.clientid == myclient.clientid && (datedebut != null ? x.cavoirdate.Date >= datedebut : true))
                        .OrderBy(x => x.cavoirdate)
                        .ThenBy(x => x.cavoirnumero).ToList();
                    }
                }
                // Not materialised: the query runs when the foreach below enumerates it. Only rows
                // with transfere false are kept, and no display flag gates tickets.
                var tickets = mycontext.ctickets
                    .Where(x => x.clientid == myclient.clientid && (datedebut != null ? x.cticketdate.Date >= datedebut : true) 
                    && x.transfere==false)
                    .OrderBy(x => x.cticketdate)
                    .ThenBy(x => x.cticketnumero);
                // bls and brs stay null unless Affichbl is true, while commandes is always
                // assigned just below.
                IEnumerable<cbl> bls = null;
                IEnumerable<ccommande> commandes = null;
                IEnumerable<cbr> brs = null;
                commandes = mycontext.ccommandes
                    .Where(x => x.clientid == myclient.clientid && x.transfere == false && (datedebut != null ? x.ccommandedate.Date >= datedebut : true))
                    .OrderBy(x => x.ccommandedate)
                    .ThenBy(x => x.ccommandenumero);
                if (Affichbl)
                {
                    bls = mycontext.cbls
                        .Where(x => x.clientid == myclient.clientid && x.transfere == false && (datedebut != null ? x.cbldate.Date >= datedebut : true))
                        .OrderBy(x => x.cbldate)
                        .ThenBy(x => x.cblnumero);
                    brs = mycontext.cbrs
                    .Where(x => x.clientid == myclient.clientid && x.transfere == false && (datedebut != null ? x.cbrdate.Date >= datedebut : true))
                    .OrderBy(x => x.cbrdate)
                    .ThenBy(x => x.cbrnumero);
                }
                // One counter shared by every document kind, so each row gets a unique, increasing
                // priorite in insertion order.
                int pr = 0;
                // The visibility cutoff is the earlier of today and datefin. For example, if
                // datefin is yesterday the cutoff is yesterday; if datefin is next month or null
                // the cutoff is today. Rows dated after the cutoff are still added, with isvisible
                // false.
                var datedebutrep = DateTime.Now.Date;
                if (this.datefin != null)
                {
                    if (datedebutrep > datefin)
                    {
                        datedebutrep = datefin.GetValueOrDefault();
                    }
                }

                foreach (var f in factures)
                {
                    pr++;
                    // The same column mapping is used for every kind: debit30 is totalttc plus
                    // vremise, debit60 is remise, debit90 is vremise, debit120 is totalttc, credit
                    // is acompte and solde is netapayer. Netapayer is rounded to 3 decimals before
                    // the test, so 0.0004 becomes 0.000 and gives "Réglée".
                    _journaldoc.Add(new echeancier
                    {
                        priorite = pr,
                        detid = f.cfactureid,
                        docid = f.cfacturenumero.ToString(),
                        date = f.cfacturedate.Date,
                        mode = "Facture",
                        libelle = Decimal.Round(f.netapayer, 3) > 0m ? "Non réglée" : "Réglée",
                        debit30 = f.totalttc + f.vremise,
                        debit60 = f.remise,
                        debit90 = f.vremise,
                        debit120 = f.totalttc,
                        credit = f.acompte,
                        solde = f.netapayer,
                        isvisible = f.cfacturedate.Date <= datedebutrep ? true : false
                    });
                }
                foreach (var t in tickets)
                {
                    pr++;
                    // Unlike the other kinds, tickets test netapayer without rounding, so a
                    // netapayer of 0.0004 gives "Non réglée" here.
                    _journaldoc.Add(new echeancier
                    {
                        priorite = pr,
                        detid = t.cticketid,
                        docid = t.cticketnumero.ToString(),
                        date = t.cticketdate.Date,
                        mode = "Ticket",
                        libelle = t.netapayer > 0m ? "Non réglée" : "Réglée",
                        debit30 = t.totalttc + t.vremise,
                        debit60 = t.remise,
                        debit90 = t.vremise,
                        debit120 = t.totalttc,
                        credit = t.acompte,
                        solde = t.netapayer,
                        isvisible = t.cticketdate.Date <= datedebutrep ? true : false
                    });
                }
                foreach (var c in commandes)
                {
                    pr++;
                    _journaldoc.Add(new echeancier
                    {
                        priorite = pr,
                        detid = c.ccommandeid,
                        docid = c.ccommandenumero.ToString(),
                        date = c.ccommandedate.Date,
                        mode = "Commande",
                        libelle = Decimal.Round(c.netapayer, 3) > 0m ? "Non réglée" : "Réglée",
                        debit30 = c.totalttc + c.vremise,
                        debit60 = c.remise,
                        debit90 = c.vremise,
                        debit120 = c.totalttc,
                        credit = c.acompte,
                        solde = c.netapayer,
                        isvisible = c.ccommandedate.Date <= datedebutrep ? true : false
                    });
                }
                foreach (var a in avoirs)
                {
                    pr++;
                    // Avoirs use the masculine labels "Réglé" and "Non réglé"; the rest of the
                    // mapping matches the other kinds.
                    _journaldoc.Add(new echeancier
                    {
                        priorite = pr,
                        detid = a.cavoirid,
                        docid = a.cavoirnumero.ToString(),
                        date = a.cavoirdate.Date,
                        mode = "Avoir",
                        libelle = Decimal.Round(a.netapayer, 3) > 0m ? "Non réglé" : "Réglé",
                        debit30 = a.totalttc + a.vremise,
                        debit60 = a.remise,
                        debit90 = a.vremise,
                        debit120 = a.totalttc,
                        credit = a.acompte,
                        solde = a.netapayer,
                        isvisible = a.cavoirdate.Date <= datedebutrep ? true : false
                    });
                }
                // brs is assigned in the same branch as bls, so a non-null bls means brs is
                // non-null too.
                if (bls != null)
                {
                    foreach (var b in bls)
                    {
                        pr++;
                        _journaldoc.Add(new echeancier
                        {
                            priorite = pr,
                            detid = b.cblid,
                            docid = b.cblnumero.ToString(),
                            date = b.cbldate.Date,
                            mode = "BL",
                            libelle = Decimal.Round(b.netapayer, 3) > 0m ? "Non réglée" : "Réglée",
                            debit30 = b.totalttc + b.vremise,
                            debit60 = b.remise,
                            debit90 = b.vremise,
                            debit120 = b.totalttc,
                            credit = b.acompte,
                            solde = b.netapayer,
                            isvisible = b.cbldate.Date <= datedebutrep ? true : false
                        });
                    }
                    foreach (var br in brs)
                    {
                        pr++;
                        _journaldoc.Add(new echeancier
                        {
                            priorite = pr,
                            detid = br.cbrid,
                            docid = br.cbrnumero.ToString(),
                            date = br.cbrdate.Date,
                            mode = "BR",
                            libelle = Decimal.Round(br.netapayer, 3) > 0m ? "Non réglée" : "Réglée",
                            debit30 = br.totalttc + br.vremise,
                            debit60 = br.remise,
                            debit90 = br.vremise,
                            debit120 = br.totalttc,
                            credit = br.acompte,
                            solde = br.netapayer,
                            isvisible = br.cbrdate.Date <= datedebutrep ? true : false
                        });
                    }
                }
                // Sorts by date, then by priorite, so rows on the same day keep the insertion
                // order of the kinds: factures, tickets, commandes, avoirs, BL, then BR. For
                // example, a facture with priorite 2 comes before an avoir with priorite 5 on the
                // same day. The field then points to a new instance, which bindings holding the
                // old collection do not see on their own.
                _journaldoc = new ObservableCollection<echeancier>(_journaldoc.OrderBy(x => x.date.Date).ThenBy(x => x.priorite));
                // This notification makes the view reread the property and pick up the replaced
                // collection, so the name must match the property, journaldoc.
                RaisePropertyChanged("journaldoc");
            }
            catch (Exception)
            {

            }
        }
    }
}
