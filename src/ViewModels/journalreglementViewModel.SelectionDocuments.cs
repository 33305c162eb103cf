/*
 * Rebuilds the payment-detail list for whichever documents are currently selected in a data grid,
 * then recomputes three totals from it. The selected rows give a list of ids; SelectedTypeDoc.id
 * chooses which of seven document sets in mycontext is filtered by those ids and passed to that
 * type's static info query. Each returned row is paired with GetReglementInfo output and stored as
 * a MyDocumentReglementInfo. Cases 1 to 4 read clientid and client.nom and pass true to
 * GetReglementInfo; cases 5 to 7 read fournisseurid and fournisseur.nom and pass false. The list,
 * the totals and TileDocument are then announced to the view.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using Galvalia.Model;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Net.Sockets;
namespace Galvalia.ViewModels
{
    public partial class journalreglementViewModel : ViewModelBase
    {



        /// <summary>
        /// The DevExpress Command attribute exposes this method as a bindable command; the view
        /// passes the grid itself as the parameter so the handler can read its whole selection.
        /// </summary>
        [Command]
        public void onSelection2Changed(Syncfusion.UI.Xaml.Grid.SfDataGrid obj)

        {

            // A null grid leaves the previous list and totals untouched and raises no
            // notification.
            if (obj == null)

                return;

            // The selection is read before the try so a null selection is handled as a normal
            // early exit inside it.
            var a = obj.SelectedItems;

            // Any exception empties the list, resets the totals and shows the error message.
            try

            {

                // Clearing first means each call replaces the previous contents rather than adding
                // to them.
                itemReglementInfo.Clear();

                // Reaching this return leaves the list already emptied, but no notification is
                // raised and the totals keep their previous values.
                if (a == null)

                    return;

                // An empty selection gives an empty id list, so the filter below matches nothing
                // and every total sums to 0.
                List<long> docselect = new List<long>();

                foreach (var snap in a)

                {

                   

                        // Assumes every selected row is a MyDocumentInfo; any other row type
                        // throws and ends the rebuild through the catch.
                        docselect.Add((snap as MyDocumentInfo).id);

                }

                

                if (a != null)

                {

                   

                    // Declared dynamic so each case can hold a different result type; member
                    // access such as i.cfactureid is bound at run time, and a missing member
                    // throws into the catch.
                    dynamic q = null;

                    // An id outside 1 to 7 matches no case, leaving the list empty and the totals
                    // at 0; a null SelectedTypeDoc throws into the catch.
                    switch (SelectedTypeDoc.id)

                    {

                        case 1:

                            // Only documents whose id appears in the selection are read, so the
                            // list holds one entry per matched document.
                            q = cfacture.GetfactureInfo(mycontext.cfactures.Where(x => docselect.Contains(x.cfactureid)));

                            foreach (var i in q)

                            {

                                // The id and number identify the document's payments; the true
                                // flag is shared by cases 1 to 4, while the supplier cases pass
                                // false.
                                var result = GetReglementInfo(i.cfactureid, i.cfacturenumero, true);

                                // A row whose client is null throws here, which discards every
                                // entry built so far.
                                itemReglementInfo.Add(new MyDocumentReglementInfo { numero = i.cfacturenumero, clientid = i.clientid, date = i.cfacturedate, raison = i.client.nom, restapaye = i.netapayer, totalht = i.totalnetht, totalttc = i.totalttc, MyDocumentReglementInfoid = i.cfactureid, DocReglementInfo = result });


                            }
                           
                            break;

                        case 2:

                            q = cticket.GetblInfo(mycontext.ctickets.Where(x => docselect.Contains(x.cticketid)));

                            foreach (var i in q)

                            {

                                var result = GetReglementInfo(i.cticketid, i.cticketnumero, true);

                                itemReglementInfo.Add(new MyDocumentReglementInfo { numero = i.cticketnumero, clientid = i.clientid, date = i.cticketdate, raison = i.client.nom, restapaye = i.netapayer, totalht = i.totalnetht, totalttc = i.totalttc, MyDocumentReglementInfoid = i.cticketid, DocReglementInfo = result });


                            }

                            break;
                        case 3:

                            q = cbl.GetblInfo(mycontext.cbls.Where(x => docselect.Contains(x.cblid)));
                          
                            foreach (var i in q)

                            {

                                var result = GetReglementInfo(i.cblid, i.cblnumero, true);

                                itemReglementInfo.Add(new MyDocumentReglementInfo { numero = i.cblnumero, clientid = i.clientid, date = i.cbldate, raison = i.client.nom, restapaye = i.netapayer, totalht = i.totalnetht, totalttc = i.totalttc, MyDocumentReglementInfoid = i.cblid, DocReglementInfo = result });


                            }

                            break;
                        case 4:

                            q = Galvalia.Model.ccommande.GetcommandeInfo(mycontext.ccommandes.Where(x => docselect.Contains(x.ccommandeid)));

                            foreach (var i in q)

                            {

                                var result = GetReglementInfo(i.ccommandeid, i.ccommandenumero, true);

                                itemReglementInfo.Add(new MyDocumentReglementInfo { numero = i.ccommandenumero, clientid = i.clientid, date = i.ccommandedate, raison = i.client.nom, restapaye = i.netapayer, totalht = i.totalnetht, totalttc = i.totalttc, MyDocumentReglementInfoid = i.ccommandeid, DocReglementInfo = result });


                            }
                            break;
                        case 5:

                            q = Galvalia.Model.ffacture.GetfactureInfo(mycontext.ffactures.Where(x => docselect.Contains(x.ffactureid)));

                            foreach (var i in q)

                            {

                                var result = GetReglementInfo(i.ffactureid, i.ffacturenumero, false);

                                // Supplier cases store fournisseurid in the clientid field and
                                // take the name from fournisseur rather than client.
                                itemReglementInfo.Add(new MyDocumentReglementInfo { numero = i.ffacturenumero, clientid = i.fournisseurid, date = i.ffacturedate, raison = i.fournisseur.nom, restapaye = i.netapayer, totalht = i.totalnetht, totalttc = i.totalttc, MyDocumentReglementInfoid = i.ffactureid, DocReglementInfo = result });


                            }

                            break;
                        case 6:

                            // This query takes an extra argument 0, unlike the other six.
                            q = Galvalia.Model.fbl.GetblInfo(mycontext.fbls.Where(x => docselect.Contains(x.fblid)), 0);

                            foreach (var i in q)

                            {


                               
                                var result = GetReglementInfo(i.fblid, i.fblnumero, false);

                                itemReglementInfo.Add(new MyDocumentReglementInfo { numero = i.fblnumero, clientid = i.fournisseurid, date = i.fbldate, raison = i.fournisseur.nom, restapaye = i.netapayer, totalht = i.totalnetht, totalttc = i.totalttc, MyDocumentReglementInfoid = i.fblid, DocReglementInfo = result });


                            }

                            break;
                        case 7:

                            q = Galvalia.Model.fcommande.GetcommandeInfo(mycontext.fcommandes.Where(x => docselect.Contains(x.fcommandeid)));

                            foreach (var i in q)

                            {

                                var result = GetReglementInfo(i.fcommandeid, i.fcommandenumero, false);

                                itemReglementInfo.Add(new MyDocumentReglementInfo { numero = i.fcommandenumero, clientid = i.fournisseurid, date = i.fcommandedate, raison = i.fournisseur.nom, restapaye = i.netapayer, totalht = i.totalnetht, totalttc = i.totalttc, MyDocumentReglementInfoid = i.fcommandeid, DocReglementInfo = result });


                            }
                            break;
                    }

                    

                    // Sums run over whatever the switch produced; for two entries with totalht 100
                    // and 250, TotalHT becomes 350, and an empty list gives 0.
                    TotalHT = itemReglementInfo.Sum(x => x.totalht);
                    TotalTTC = itemReglementInfo.Sum(x => x.totalttc);
                    Resteapaye= itemReglementInfo.Sum(x => x.restapaye);


                }
                // The notifications run here when the rebuild finishes without an exception; after
                // a failure, the catch empties the list and announces the reset totals.
                RaisePropertyChanged(()=>itemReglementInfo);
                // TileDocument is not assigned here; it is notified together with the list.
                RaisePropertyChanged(()=>TileDocument);
           
                RaisePropertyChanged(()=>TotalHT);
                RaisePropertyChanged(()=>TotalTTC);
                RaisePropertyChanged(()=>Resteapaye);
            }
            catch (Exception ex)
            {
                itemReglementInfo.Clear();
                // The chained assignment sets all three totals to 0 in one statement.
                TotalHT = TotalTTC = Resteapaye = 0;
                RaisePropertyChanged(()=>itemReglementInfo);
                RaisePropertyChanged(()=>TileDocument);
                RaisePropertyChanged(()=>TotalHT);
                RaisePropertyChanged(()=>TotalTTC);
                RaisePropertyChanged(()=>Resteapaye);
                // The box is shown after the reset and notifications, so the bound view already
                // shows the emptied list while the message is open.
                System.Windows.MessageBox.Show(ex.Message);
            }



        }
    }
}
