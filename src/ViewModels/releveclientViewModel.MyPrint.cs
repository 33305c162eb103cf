/*
 * MyPrint turns an option code into one of several client reports, built from the selected client,
 * the optional start and end dates, and either the view model's loaded collections or the database
 * context. It then hands the result to a print or report method on mycalcul. Codes 2, 3, 4 and 55
 * pick their own branches, and every other value, including the 0 used for a null argument, falls
 * to the statement branch. Any exception, including a code that Convert cannot turn into an
 * integer, is shown in a message box rather than rethrown.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Galvalia.ViewModels
{
    public partial class releveclientViewModel : DevExpress.Mvvm.ViewModelBase
    {
        [Command]
        public void MyPrint(object obj)
        {
            try
            {
                // A null command parameter leaves the code at 0, so it takes the default statement
                // branch.
                int _valuecheked = 0;
                if (obj != null)
                {
                    _valuecheked = Convert.ToInt32(obj);

                }
                // Codes up to 3, including 0 and negative values, need a selected client; without
                // one the command returns silently and prints nothing.
                if (_valuecheked <= 3)
                {
                    if (Selectedclient == null)
                    {
                        return;
                    }
                }
                string _periode = "";
                // The period caption stays empty when neither date is set; when only one is set,
                // the missing side is shown as dashes, giving for example " DU : " plus the short
                // date, then " AU : -------------------".
                if (datedebut != null || datefin != null)
                {
                    if (datedebut != null)
                    {
                        _periode += " DU : " + datedebut.Value.ToShortDateString();
                    }
                    else 
                    {
                        _periode += " DU : -------------------";
                    }
                    if (datefin != null)
                    {
                        _periode += " AU : " + datefin.Value.ToShortDateString();
                    }
                    else
                    {
                        _periode += " AU : -------------------";
                    }
                }
                if (_valuecheked == 2)
                {
                    // GetclientInfo output is narrowed to the single selected client.
                    ObservableCollection<client> _mylistclients = new ObservableCollection<client>(client.GetclientInfo(LookUpclients.AsQueryable(), false).Where(x => x.clientid == Selectedclient.clientid));
                    MyMasterObjectSource tosource = new MyMasterObjectSource();
                    tosource.detreleveclients = Detreleve2s;
                    tosource.paramstring = "Journal Client : " + Selectedclient.nom;
                    if (!string.IsNullOrEmpty(Selectedclient.mf))
                    {
                        tosource.paramstring2 = "Client : " + Selectedclient.nom + "           MF :" + Selectedclient.mf;
                    }
                    else
                    {
                        tosource.paramstring2 = "Client : " + Selectedclient.nom;
                    }
                    tosource.paramstring = "Journal Client  " + _periode;
                    // The debit and credit totals count every row; the third value is debit minus
                    // credit, e.g. 1500 - 600 = 900.
                    tosource.paramdecimal = Detreleve2s.Sum(x => x.debit);
                    tosource.paramdecimal2 = Detreleve2s.Sum(x => x.credit);
                    tosource.paramdecimal3 = tosource.paramdecimal - tosource.paramdecimal2;
                    mycalcul.ShowReport(tosource, "Journalclt");
                }
                else if (_valuecheked == 3)
                {
                    ObservableCollection<client> _mylistclients = new ObservableCollection<client>(client.GetclientInfo(LookUpclients.AsQueryable(), false).Where(x => x.clientid == Selectedclient.clientid));
                    MyMasterObjectSource tosource = new MyMasterObjectSource();
                    ObservableCollection<detreleveclient> _mylistdetre = new ObservableCollection<detreleveclient>();
                    // Each schedule row in journaldoc is copied into a statement row so the
                    // document report can reuse the statement line type; the label fills both
                    // designation and etat.
                    foreach (echeancier ech in journaldoc)
                    {
                        _mylistdetre.Add(new detreleveclient()
                        {
                            priorite = ech.priorite,
                            detid = ech.detid,
                            docid = ech.docid,
                            dateoperation = ech.date,
                            designation = ech.libelle,
                            mode = ech.mode,
                            etat = ech.libelle,
                            debit30 = ech.debit30,
                            debit60 = ech.debit60,
                            debit90 = ech.debit90,
                            debit120 = ech.debit120,
                            credit = ech.credit,
                            solde = ech.solde,
                            isvisible = ech.isvisible
                        });
                    }
                    tosource.detreleveclients = _mylistdetre;
                    tosource.clients = _mylistclients;
                    tosource.paramstring = "Journal Document  " + _periode;
                    mycalcul.ShowReport(tosource, "relevedoc");
                }
                else if (_valuecheked == 4)
                {
                    // Today's date is taken once so every filter below compares against the same
                    // day.
                    var jour = new
                    {
                        datauj = DateTime.Now.Date
                    };
                    // Only clients with a positive balance that are not counter-sale clients are
                    // listed, largest balance first.
                    ObservableCollection<client> _mylistclients = new ObservableCollection<client>(client.GetclientInfo(mycontext.clients.AsNoTracking(), false).Where(x => x.solde > 0 && x.isventecomptoir == false).OrderByDescending(x => x.solde));
                    MyMasterObjectSource tosource = new MyMasterObjectSource();
                    // These stay unexecuted queries, so each per-client Sum below sends its own
                    // database query.
                    var _factures = mycontext.cfactures.AsNoTracking().Where(x => x.cfacturedate.Date >=jour.datauj.Date && x.netapayer > 0);
                    // Delivery notes count only while not yet transferred, along with invoices,
                    // dated today or later with a positive amount due.
                    var _cbls = mycontext.cbls.AsNoTracking().Where(x => x.cbldate.Date >= jour.datauj && x.transfere == false  && x.netapayer > 0);
                    ObservableCollection<detreleveclient> _detres = new ObservableCollection<detreleveclient>();
                    foreach (client cc in _mylistclients)
                    {
                        // The day's takings are the client's invoices plus delivery notes, and the
                        // prior balance is what remains: a balance of 1000 with 250 taken today
                        // gives 750.
                        cc.cajournalier = _factures.Where(x => x.clientid == cc.clientid).Sum(x => x.netapayer)+ _cbls.Where(x => x.clientid == cc.clientid).Sum(x => x.netapayer);
                        cc.anciensolde = cc.solde - cc.cajournalier;
                    }
                    mycalcul.Printsuivieclient(_mylistclients);
                }
                else if (_valuecheked == 55)
                {
                    // All non-counter clients are listed here, not only those with a positive
                    // balance, and the per-period figures below replace their balance.
                    ObservableCollection<client> _mylistclients = new ObservableCollection<client>(client.GetclientInfo(mycontext.clients.AsNoTracking(), false).Where(x =>  x.isventecomptoir == false).OrderByDescending(x => x.solde));
                    MyMasterObjectSource tosource = new MyMasterObjectSource();
                    // A missing start or end date turns that bound into true, so the filter stays
                    // open on that side; ToList loads the matching invoices once for the
                    // per-client loop.
                    var _factures = mycontext.cfactures.Where(x => (true == true && (datedebut != null ? x.cfacturedate.Date >= datedebut : true)) && (datefin != null ? x.cfacturedate.Date <= datefin : true))
                        .OrderBy(x => x.cfacturedate).ToList();
                    var _avoirs = mycontext.cavoirs.Where(x => (true == true && (datedebut != null ? x.cavoirdate.Date >= datedebut : true)) && (datefin != null ? x.cavoirdate.Date <= datefin : true))
                        .OrderBy(x => x.cavoirdate).ToList();
                    // Payments are filtered on their due date, not their entry date, and ordered
                    // by entry date.
                    var _reglements = creglement.GetfichesuivedetInfo(mycontext.creglements.Where(x => (true == true && (datedebut != null ? x.echeance.Date >= datedebut : true)) && (datefin != null ? x.echeance.Date <= datefin : true))
                        .OrderBy(x => x.date));
                    foreach (client cc in _mylistclients)
                    {
                        // Turnover is invoices TTC minus credit notes TTC and payments are summed
                        // separately, so 2000 invoiced, 300 credited and 1200 paid give 1700, 1200
                        // and a balance of 500.
                        cc.cajournalier = _factures.Where(x => x.clientid == cc.clientid).Sum(x => x.totalttc)- _avoirs.Where(x => x.clientid == cc.clientid).Sum(x => x.totalttc);
                        cc.anciensolde = _reglements.Where(x => x.clientid == cc.clientid).Sum(x => x.montant);
                        cc.solde = cc.cajournalier - cc.anciensolde;
                    }
                    // Clients with neither turnover nor payments in the period are left out of the
                    // printed list.
                    mycalcul.Printsoldeclient(new ObservableCollection<client>(_mylistclients.Where(x => x.cajournalier != 0 || x.anciensolde != 0)), _periode);
                }
                else
                {
                    // The default statement uses the selected client's details with the Detreleves
                    // rows and the period caption.
                    ObservableCollection<client> _mylistclients = new ObservableCollection<client>(client.GetclientInfo(LookUpclients.AsQueryable(), false).Where(x => x.clientid == Selectedclient.clientid));
                    mycalcul.Printreleveclt(Detreleves, _mylistclients, _periode);
                }
            }
            catch (Exception ey)
            {
                System.Windows.MessageBox.Show(ey.Message);
            }
        }
    }
}
