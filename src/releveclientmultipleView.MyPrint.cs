/*
 * Runs a print command that reads an integer code from its parameter and prints one client report
 * through mycalcul. Code 1 lists clients who owe money. Code 4 splits each balance into today's
 * sales and the earlier amount. Code 55 works out balances over the chosen date range. Codes 2 and
 * 3 print nothing, and most other codes print the statement of the selected client. The date
 * bounds datedebut and datefin filter code 55 and form the header text for codes 55 and the
 * statement.
 */
namespace Galvalia;

using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using DsxGridCtrl;

public partial class releveclientmultipleView : UserControl,INotifyPropertyChanged
{

    [Command]
    public void MyPrint(object obj = null)
    {
        // Any exception, including a parameter that Convert.ToInt32 cannot read, ends the command
        // silently with nothing printed.
        try
        {
            // A null parameter leaves code 0, which goes to the statement branch and needs a
            // selected client.
            int iamprint = 0;
            if (obj != null)
                iamprint = Convert.ToInt32(obj);

            // Codes up to 3, including 0 and negatives, need a selected client. Codes 4 and 55
            // cover all clients and go on without one.
            if (iamprint <= 3 && Selectedclient == null)
                return;

            string datemessage = "";
            // The header stays empty when neither bound is set. A missing bound shows as dashes,
            // so with only datedebut set it reads " DU : <date> AU : -------------------".
            if (this.datedebut != null || this.datefin != null)
            {
                if (this.datedebut != null)
                    datemessage += " DU : " + this.datedebut.Value.ToShortDateString();
                else
                    datemessage += " DU : -------------------";
                if (this.datefin != null)
                    datemessage += " AU : " + this.datefin.Value.ToShortDateString();
                else
                    datemessage += " AU : -------------------";

            }
            if (iamprint == 1)
            {
                // Counter-sale clients and clients with no positive balance are left out, and the
                // largest debts come first.
                var getitemliste = client.GetclientInfo(mycontext.clients.AsNoTracking(), false).Where(x => x.solde > 0 && x.isventecomptoir == false).OrderByDescending(x => x.solde);
                mycalcul.PrintMyclientliste(new ObservableCollection<client>(getitemliste));
            }
            else if (iamprint != 2 && iamprint != 3)
            {
                // Codes 2 and 3 reach no branch here, so they print nothing.
                if (iamprint == 4)
                {
                    IQueryable<client> getlistclt = client.GetclientInfo(mycontext.clients.AsNoTracking(), false);
                    ObservableCollection<client> clients = new ObservableCollection<client>(from x in getlistclt
                                                                                             where x.solde > 0 && x.isventecomptoir == false
                                                                                             orderby x.solde descending
                                                                                             select x);
                    new MyMasterObjectSource();
                    DateTime datauj = DateTime.Now.Date;
                    // Only invoices dated today or later with a positive amount due count toward
                    // today's sales.
                    IQueryable<cfacture> getlistfacture = mycontext.cfactures.AsNoTracking();
                    IQueryable<cfacture> fs = from x in getlistfacture
                                              where x.cfacturedate.Date >= datauj.Date && x.netapayer > 0
                                              select x;
                    IQueryable<cbl> getlistbl = mycontext.cbls.AsNoTracking();
                    // Delivery notes count only when they are not flagged as transferred, are
                    // dated today or later and have a positive amount due.
                    IQueryable<cbl> s = from x in getlistbl
                                        where x.cbldate.Date >= datauj.Date && x.transfere == false && x.netapayer > 0
                                        select x;

                    foreach (client client in clients)
                    {
                        // Each Sum runs as its own query per client. With solde 500, today's
                        // invoice 120 and delivery note 30, cajournalier is 150 and anciensolde is
                        // 350.
                        client.cajournalier = fs.Where(x => x.clientid == client.clientid).Sum(x => x.netapayer) + s.Where(x => x.clientid == client.clientid).Sum(x => x.netapayer);
                        client.anciensolde = (client.solde - client.cajournalier);
                    }

                    mycalcul.Printsuivieclient(clients);
                }
                else if (iamprint == 55)
                {
                    // Unlike code 4, clients with zero or negative balances are kept, because
                    // solde is recomputed below.
                    ObservableCollection<client> trciente = new ObservableCollection<client>((from x in client.GetclientInfo(mycontext.clients.AsNoTracking(), false)
                                                                                               where x.isventecomptoir == false
                                                                                               orderby x.solde descending
                                                                                               select x));
                    new MyMasterObjectSource();
                    // A null bound applies no filter on that side of the date range.
                    List<cfacture> fs = mycontext.cfactures.Where(x => (this.datedebut != null ? x.cfacturedate.Date >= this.datedebut : true) && (this.datefin != null ? x.cfacturedate.Date <= this.datefin : true)).OrderBy(x => x.cfacturedate).ToList();
                    List<cavoir> ds = mycontext.cavoirs.Where(x => (this.datedebut != null ? x.cavoirdate.Date >= this.datedebut : true) && (this.datefin != null ? x.cavoirdate.Date <= this.datefin : true)).OrderBy(x => x.cavoirdate).ToList();
                    // Payments are filtered by due date but ordered by payment date.
                    IQueryable<creglement> getlistrglt = mycontext.creglements.Where(x => (this.datedebut != null ? x.echeance.Date >= this.datedebut : true) && (this.datefin != null ? x.echeance.Date <= this.datefin : true));
                    IQueryable<creglement> rs = creglement.GetfichesuivedetInfo(getlistrglt.OrderBy(x => x.date));

                    foreach (client client in trciente)
                    {
                        // With invoices of 1000, credit notes of 100 and payments of 600,
                        // cajournalier is 900, anciensolde is 600 and solde is overwritten to 300
                        // on these untracked objects.
                        client.cajournalier = fs.Where(x => x.clientid == client.clientid).Sum(x => x.totalttc) - ds.Where(x => x.clientid == client.clientid).Sum(x => x.totalttc);
                        client.anciensolde = rs.Where(x => x.clientid == client.clientid).Sum(x => x.montant);
                        client.solde = client.cajournalier - client.anciensolde;
                    }

                    // Clients with no sales and no payments in the range are dropped from the
                    // printout.
                    mycalcul.Printsoldeclient(new ObservableCollection<client>(trciente.Where(x => x.cajournalier != 0 || x.anciensolde != 0)), datemessage);
                }
                else if (Selectedclient != null)
                {
                    // The selected client is reloaded through GetclientInfo rather than taken from
                    // the current selection.
                    client selclient = client.GetclientInfo(mycontext.clients.AsNoTracking().Where(x => x.clientid == Selectedclient.clientid), false).FirstOrDefault();
                    // Detreleves and Mysoldefinal are read right after this call on the reloaded
                    // client.
                    remplir_releve(selclient);
                    // The "soldefinal" line is excluded from the rows, and the final balance is
                    // passed separately as Mysoldefinal.
                    ObservableCollection<detreleveclient> releves = new ObservableCollection<detreleveclient>(Detreleves.Where(x => x.typelibelle != "soldefinal"));
                    ObservableCollection<client> selclients = new ObservableCollection<client>();
                    selclients.Add(selclient);
                    mycalcul.Printreleveclt(releves, selclients, datemessage, Mysoldefinal);
                }
            }
        }
        catch (Exception)
        {
        }
    }
}
