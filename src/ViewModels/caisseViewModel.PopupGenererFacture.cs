/*
 * Handles the cash register screen's popups and side actions. Commands take WPF controls from the
 * view (popups, the detail grid, the barcode box) and store them in fields that later methods use,
 * such as closing mypopup before invoicing or printing. The main path turns the current ticket
 * into an invoice: a rights check and an already-invoiced check, a confirmation, an optional
 * client change, then one database transaction that writes the invoice header, one detail row per
 * ticket line and marks the ticket invoiced. After the commit the ticket is saved and the invoice
 * printed. Other commands gate client creation, return mode, ticket printing and credit settlement
 * on register rights or ticket totals.
 */
#nullable disable
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using DevExpress.Mvvm;
using DevExpress.Mvvm.ViewModel;
using Microsoft.EntityFrameworkCore;
using Galvalia.Model;
using Galvalia.Views;
using Galvalia.Views.Caisse;
using Galvalia.Localization;

namespace Galvalia.ViewModels;

public partial class caisseViewModel : ViewModelBase
{
    /// <summary>
    /// Each time the frame's visibility changes, keyboard focus goes back to the barcode box stored
    /// by Getvbarcode; a failure is shown in a message box rather than thrown.
    /// </summary>
    private void Myfram_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        try
        {
           Util.FocusThatWorks(Vbarcode);
        }
        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }
    }
    /// <summary>
    /// Each read builds a new Command around GetPopup; the view passes the popup as parameter so
    /// Genererfacture and PrintCticket can close it.
    /// </summary>
    public ICommand GetPopupCommand
    {
        get
        {
            return (new Command(GetPopup, true));
        }
    }

    /// <summary>
    /// A null parameter leaves the stored popup unchanged, while a non-Popup object sets mypopup to
    /// null through the as cast.
    /// </summary>
    public void GetPopup(object obj)
    {
        try
        {
            if (obj != null)
            {
                mypopup = obj as Popup;
            }


        }
        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }
    }
    public ICommand GetPopupRemiseCommand
    {
        get
        {
            return (new Command(GetPopupRemise, true));
        }
    }

    /// <summary>
    /// Same pattern as GetPopup, storing the popup in mypopupremise.
    /// </summary>
    public void GetPopupRemise(object obj)
    {
        try
        {
            if (obj != null)
            {
                mypopupremise = obj as Popup;
            }


        }
        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }
    }

    public ICommand GetgriddetCommand
    {
        get
        {
            return (new Command(Getgriddet, true));
        }
    }

    /// <summary>
    /// Stores the ticket detail grid and resets editing to a new empty detcticket in add mode with
    /// no current item. It then sets column visibility from modegridcaisse: mode 1 shows only
    /// column 0, mode 2 only column 1, mode 12 both, and any other value hides both. Exceptions,
    /// including a grid with fewer than two columns, are ignored.
    /// </summary>
    public void Getgriddet(object obj)
    {
        try
        {
            if (obj != null)
            {
                griddet = obj as DataGrid;
                Selecteddetcticket = new detcticket();
                ISADD = true;
                MyCurrentItem = null;
            
                griddet.Columns[0].Visibility = mydbinit.modegridcaisse == 1 || mydbinit.modegridcaisse==12 ? Visibility.Visible : Visibility.Collapsed ;
                griddet.Columns[1].Visibility = mydbinit.modegridcaisse == 2 || mydbinit.modegridcaisse == 12 ? Visibility.Visible : Visibility.Collapsed ;
            }


        }
        catch (Exception)
        {
        }
    }

    public ICommand GenererfactureCommand
    {
        get
        {
            return (new Command(Genererfacture, true));
        }
    }

    public void Genererfacture(object obj)
    {
        try
        {
            if (mypopup != null)
            {
                mypopup.IsOpen = false;
            }
            // The register's facturation flag must be set before any invoice can be made from it.
            if (!mydbinit.mycaisse.facturation)
            {
                DXMessageBox.Show(ViewResources.Confirmation_Caption, "Vous n'avez pas le droit de facturé sur cette caisse!!", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // A ticket already in status 3 (invoiced here) or transferred (invoiced from the back
            // office) has been invoiced; stopping here prevents a second invoice for it.
            if (CurrentCtickt.etatblid == 3 || CurrentCtickt.transfere)
            {
                DXMessageBox.Show("Ticket facturée");
                return;
            }
            // Nothing is written unless the user answers Yes.
            if (DXMessageBox.Show("Confirmation", "Générer facture ?", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
            {
                return;
            }
            // When the selected client is the counter client named Passager, the user may pick
            // another one. The new client is applied only if the search dialog returns true and
            // Selectedclient is still set; otherwise the invoice goes to Passager.
            if (Selectedclient.nom == "Passager" && Selectedclient.isventecomptoir )
            {
                if (DXMessageBox.Show("Question", "Voulez-vous changer le client ", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                    bool? ret = new SearshClientView
                    {
                        DataContext = this
                    }.ShowDialog();
                    if (ret.HasValue && ret.Value && Selectedclient!=null)
                    {
                        myrefreshClient(Selectedclient);
                    }
                }
            }
            // The next number for the current year is read from mycontext, outside the transaction
            // below, and is used both for the header and to read the header back.
            long newnumero = cfacture.Getnumber(mycontext.cfactures, DateTime.Now.Year);
            long idfact = 0;
            cfacture myfacturepos=null ;
            using (departmentContext context = new())
            {
                try
                {
                    // The header, the detail rows and both ticket updates share this transaction,
                    // so a failure at any step undoes all of them.
                    context.Database.BeginTransaction();
                     // Totals are copied from the ticket, except that the company's droittimbre is
                     // stored on its own and also added to acompte: a ticket with acompte 10 and
                     // droittimbre 0.6 gives an invoice acompte of 10.6.
                     cfacture facturepos = new()
                     {
                         cfacturenumero = newnumero,
                         cfacturedate = DateTime.Now.Date,
                         datecreation = DateTime.Now.Date,
                         clientid = Selectedclient.clientid,
                         etatfactureid = 1,
                         modepieceid = CurrentCtickt.modepieceid,
                         siteid = CurrentCtickt.siteid,
                         totalbrutht = CurrentCtickt.totalbrutht,
                         totalnetht = CurrentCtickt.totalnetht,
                         remise = CurrentCtickt.remise,
                         totalqte = CurrentCtickt.totalqte,
                         vremise = CurrentCtickt.vremise,
                         totalttc = CurrentCtickt.totalttc,
                         totaltva = CurrentCtickt.totaltva,
                         acompte = CurrentCtickt.acompte+mydbinit.mysociete.droittimbre,
                         netapayer = CurrentCtickt.netapayer,
                        droittimbre= mydbinit.mysociete.droittimbre
                     };
                    myfacturepos = facturepos;
                     context.cfactures.Add(facturepos);
                     // This save writes the header so that it exists as a row before its detail
                     // rows are added.
                     context.SaveChanges();

                    // The header is read back by its number, and that row's cfactureid and date
                    // are written into every detail row.
                    cfacture myfacture = cfacture.Getfacture(context.cfactures, newnumero);
                    // Each ticket line becomes one invoice line, taken in cticketid order, with
                    // its quantity, price, remise and tax fields copied and detcticketid kept as a
                    // link back to the ticket line.
                    var mydetails = LookUpdetctickets.OrderBy(x => x.cticketid).ToList();
                    foreach (var item in mydetails)
                    {
                        context.detcfactures.Add(new detcfacture
                        {
                            cfactureid = myfacture.cfactureid,
                            produitid = item.produitid,
                            taxefamilleid = item.taxefamilleid,
                            qte = item.qte,
                            ht = item.ht,
                            ttc = item.ttc,
                            totalht = item.totalht,
                            totalhtnet = item.totalhtnet,
                            totalttc = item.totalttc,
                            totalttcnet = item.totalttcnet,
                            remise = item.remise,
                            remise2 = item.remise2,
                            tva = item.tva,
                            vtva = item.vtva,
                            taxe1 = item.taxe1,
                            vtaxe1 = item.vtaxe1,
                            taxe2 = item.taxe2,
                            vtaxe2 = item.vtaxe2,
                            taxe3 = item.taxe3,
                            vtaxe3 = item.vtaxe3,
                            taxe4 = item.taxe4,
                            vtaxe4 = item.vtaxe4,
                            detcticketid = item.detcticketid,
                            siteid = facturepos.siteid,
                            date = myfacture.cfacturedate
                        });
                    }
                    // Links the invoice to its ticket with a direct SQL update inside the same
                    // transaction.
                    context.Database.ExecuteSqlRaw("update cfactures set cticketid={0} where cfactureid={1}", CurrentCtickt.cticketid, myfacture.cfactureid);
                    // Status 3 and transfere mark the ticket as invoiced; the check near the top of
                    // this method and the back office's Transfert refuse to invoice it again.
                    context.Database.ExecuteSqlRaw("update ctickets set etatblid=3,transfere=true where cticketid={0}", CurrentCtickt.cticketid);
                    context.SaveChanges();
                    context.Database.CommitTransaction();
                    idfact = myfacture.cfactureid;
                }
                catch (Exception )
                {
                    // Rolling back discards the header and lines already saved, and rethrowing
                    // skips SaveTicket and printing.
                    context.Database.RollbackTransaction();
                    throw;
                }
            }
            // Reached only after the transaction committed; a failure is passed to the outer
            // handler, which shows it.
            SaveTicket(0);
            if (idfact > 0)
            {

                 // The print receives the in-memory header built above rather than the row read
                 // back by number.
                 mycalcul.PrintMycfacture(myfacturepos, false, false, false, false);
            }

        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }
    }

    public ICommand CreateClientCommand
    {
        get
        {
            return (new Command(CreateClient, true));
        }
    }

    /// <summary>
    /// Requires right 014. The client is locked when the ticket holds an acompte, or when a client
    /// other than Passager that is not a counter client is set on a non-return ticket with a
    /// positive total quantity.
    /// </summary>
    public void CreateClient(object obj)
    {
        try
        {
           if (!mydbinit.verifdroitcaisse("014")) return;
            if (CurrentCtickt.acompte>0 || (Selectedclient!=null && Selectedclient.nom!= "Passager" && !Selectedclient.isventecomptoir && CurrentCtickt.totalqte>0 && !CurrentCtickt.retour))
            {
                DXMessageBox.Show("Information", "Client non modifiable !!", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            string frmname = "clientViewNew";
            // The client form gets its own isolated unit of work and this view model as its
            // parent.
            clientViewModel viewmodel = clientViewModel.Create(null, new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.Isolated }, frmname);
            viewmodel.ParentViewModel = this;

            new ClientCaisseView { DataContext = viewmodel }.ShowDialog();
        }
        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }
    }

    public ICommand ExitApplicationCommand
    {
        get
        {
            return (new Command(ExitApplication, true));
        }
    }

    /// <summary>
    /// Closes the window passed as the command parameter; a null parameter does nothing.
    /// </summary>
    public void ExitApplication(object window)
    {
        try
        {

            if (window == null)
            {
                return;
            }
            if (window != null)
            {
                (window as Window).Close();
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }
    }

    public ICommand GetvbarcodeCommand
    {
        get
        {
            return (new Command(Getvbarcode, true));
        }
    }

    /// <summary>
    /// Stores the barcode box so other methods can refocus it, then gives it keyboard focus.
    /// </summary>
    public void Getvbarcode(object obj)
    {
        if (obj != null)
        {
            Vbarcode = obj as TextBox;
            if (Vbarcode.IsFocused)
            {
                Vbarcode.Focus();
            }
            System.Windows.Input.Keyboard.Focus(Vbarcode);
        }
    }

    /// <summary>
    /// Requires right 026, then flips return mode and notifies the view.
    /// </summary>
    public void RetourTicket()
    {
        try
        {
           if (!mydbinit.verifdroitcaisse("026")) return;
            IsRetour = !IsRetour ? true : false;
            RaisePropertyChanged("IsRetour");
        
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }
    }

    public ICommand PrintCticketCommand
    {
        get
        {
            return (new Command(PrintCticket, true));
        }
    }

    /// <summary>
    /// The text of the command parameter is the right code checked before Print runs.
    /// </summary>
    public void PrintCticket(object obj)
    {
        try
        {
            if (mypopup != null)
            {
                mypopup.IsOpen = false;
            }
            
            if (!mydbinit.verifdroitcaisse(obj.ToString())) return;

            Print();
        }
        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }
    }

    public ICommand ReglementCreditCommand
    {
        get
        {
            return (new Command(ReglementCredit, true));
        }
    }

    /// <summary>
    /// Opens credit settlement only when the ticket has lines, does not have both a positive net
    /// and a positive acompte after rounding to three decimals, and, on a return ticket, has a zero
    /// net. For example, netapayer 0.0004 rounds to 0, so a return ticket with that value still
    /// opens the dialog.
    /// </summary>
    public void ReglementCredit(object obj)
    {
        try
        {
            if (mycalcul.Count(LookUpdetctickets) == 0 || (Math.Round(CurrentCtickt.netapayer,3) > 0 && Math.Round(CurrentCtickt.acompte,3) > 0) ||(Math.Round(CurrentCtickt.netapayer,3) != 0 && CurrentCtickt.retour))
                return;
                    ReglementcreditViewModel viewmodel = new ReglementcreditViewModel(CurrentCtickt);
            new Reglementcredit { DataContext = viewmodel }.ShowDialog();

        }
        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }
    }

    private enum OperationActionwindow
    {
        None = 0,
        Add = 1,
        Update = 2
    }

}
