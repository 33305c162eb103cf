/*
 * Rebuilds the ViewDocumentInfo list from one of eight document tables, chosen by
 * SelectedTypeDoc.id and narrowed by the optional datedebut and datefin bounds and by a customer
 * or supplier id. It reads the selected type, the two dates and the Entity Framework context
 * mycontext from the view model's shared state, so callers must set those before calling. Every
 * matching row is turned into a MyDocumentInfo with the same five fields, so the view sees one
 * flat shape whatever the source table. ShowClient and ViewDocumentInfo are both written here and
 * announced by property-change notifications at the end. Failures are shown in a DevExpress
 * message box instead of reaching the caller.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using Galvalia.Model;
using System.Windows;
using Microsoft.EntityFrameworkCore;
using System.Windows.Controls;
using System.ServiceProcess;
using System.Net.Mail;
using System.Net.Http.Headers;
using System.Windows.Media.Media3D;
using System.Data;



using TextBox = System.Windows.Controls.TextBox;
using static System.Net.Mime.MediaTypeNames;
using DevExpress.Utils;
using System.Drawing;
using Brushes = System.Windows.Media.Brushes;

using SWF = System.Windows.Forms;
using Syncfusion.Windows.Controls;
using System.Windows.Interactivity;

using Microsoft.Web.WebView2.Wpf;

using Galvalia.Services;
using System.Net.Http;
using System.Net.Http.Json;



using Clipboard = System.Windows.Clipboard;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using MimeKit;
using MailKit;
using MailKit.Net.Smtp;



using MailMessage = System.Net.Mail.MailMessage;
using System.Net.Mime;
using Microsoft.EntityFrameworkCore.Infrastructure;



using ParameterDirection = System.Data.ParameterDirection;
using Color = System.Windows.Media.Color;




using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Grid;


using Microsoft.EntityFrameworkCore.Query;

using Microsoft.VisualBasic;
using Galvalia.ViewModels;

namespace Galvalia.ViewModels
{
    public partial class journalreglementViewModel : ViewModelBase
    {

        /// <summary>
        /// Fills ViewDocumentInfo with the documents of the type in SelectedTypeDoc. cltid filters
        /// the customer types (1 to 4 and 9) and frsid filters the supplier types (5 to 7). Each id
        /// is ignored by the types that don't use it. A value of 0, or anything not above 0, means
        /// no filter on that party, so the default call lists every customer or supplier. Only
        /// documents with totalqte above 0 are listed, so documents with a zero or negative
        /// quantity never appear.
        /// </summary>
        public void afficherdocument(long cltid = 0, long frsid = 0)
        {
            // The outer handler guards only the code outside the inner try, because the inner
            // catch already handles anything thrown while the list is built.
            try
            {
                // With no type selected nothing is touched: the previous list and ShowClient value
                // stay on screen, and no notification is raised.
                if (SelectedTypeDoc != null)
                {
                    // Any exception from a query, a date conversion or an Add lands in the catch
                    // below. The collection then keeps whatever rows were added before the
                    // failure, and the two notifications at the end are skipped.
                    try
                    {
                        // Reset before the switch so that a supplier type, or an id with no case,
                        // turns off a customer column left on by an earlier call with a customer
                        // type.
                        ShowClient = false;

                        // A fresh collection on each call means repeated calls replace the list
                        // instead of appending to it. Anything that kept a reference to the old
                        // collection keeps the old rows.
                        ViewDocumentInfo = new ObservableCollection<MyDocumentInfo>();
                        // The cases map SelectedTypeDoc.id to a table as the type combo numbers
                        // them: 1 to 4 are sales invoices, tickets, delivery notes and orders; 5 to
                        // 7 are purchase invoices, reception notes and orders; 9 is transfer
                        // delivery notes. Every case follows the same four-way pattern
                        // on datedebut and datefin, so a change to the filter must be repeated in
                        // all of them.
                        switch (SelectedTypeDoc.id)
                        {
                            //factures de vente

                            case 1:
                                // Customer documents set ShowClient so the view can show the
                                // customer column. The supplier cases leave the false set above.
                                ShowClient = true;
                                // Both bounds are inclusive and compare only the date part, so
                                // with start and end on the same day, that day's invoices at any
                                // hour are listed. If a bound can't be converted,
                                // Convert.ToDateTime throws and the inner catch reports it.
                                if (datedebut != null && datefin != null)
                                {
                                    // The ternary keeps the customer test optional: with cltid 12
                                    // only rows whose clientid is 12 pass, and with cltid 0 or -1
                                    // the test is true for every row. The query runs against the
                                    // database when the foreach starts enumerating.
                                    foreach (var facture in mycontext.cfactures.Where(m => m.totalqte > 0 && (cltid > 0 ? m.clientid == cltid : true) && m.cfacturedate.Date >= Convert.ToDateTime(datedebut).Date && m.cfacturedate.Date <= Convert.ToDateTime(datefin).Date))
                                    {
                                        // totalht is filled from the totalnetht column, and the
                                        // table's own id, number and date columns go to the shared
                                        // id, numero and date fields.
                                        ViewDocumentInfo.Add(new MyDocumentInfo { id = facture.cfactureid, numero = facture.cfacturenumero, date = facture.cfacturedate, totalht = facture.totalnetht, totalttc = facture.totalttc });
                                    }
                                }
                                else if (datedebut != null)
                                {
                                    // Only a start bound: documents from that day onward, with no
                                    // upper limit.
                                    foreach (var facture in mycontext.cfactures.Where(m => m.totalqte > 0 && (cltid > 0 ? m.clientid == cltid : true) && m.cfacturedate.Date >= Convert.ToDateTime(datedebut).Date))
                                    {
                                        ViewDocumentInfo.Add(new MyDocumentInfo { id = facture.cfactureid, numero = facture.cfacturenumero, date = facture.cfacturedate, totalht = facture.totalnetht, totalttc = facture.totalttc });
                                    }
                                }
                                else if (datefin != null)
                                {
                                    // Only an end bound: documents up to and including that day,
                                    // with no lower limit.
                                    foreach (var facture in mycontext.cfactures.Where(m => m.totalqte > 0 && (cltid > 0 ? m.clientid == cltid : true) && m.cfacturedate.Date <= Convert.ToDateTime(datefin).Date))
                                    {
                                        ViewDocumentInfo.Add(new MyDocumentInfo { id = facture.cfactureid, numero = facture.cfacturenumero, date = facture.cfacturedate, totalht = facture.totalnetht, totalttc = facture.totalttc });
                                    }
                                }
                                else
                                {
                                    // With neither date set, this branch tests only totalqte and the customer.
                                    foreach (var facture in mycontext.cfactures.Where(m => m.totalqte > 0 && (cltid > 0 ? m.clientid == cltid : true)))
                                    {
                                        // The same mapping as the other three branches, so the
                                        // list looks alike whichever date filter was used.
                                        ViewDocumentInfo.Add(new MyDocumentInfo { id = facture.cfactureid, numero = facture.cfacturenumero, date = facture.cfacturedate, totalht = facture.totalnetht, totalttc = facture.totalttc });
                                    }

                                }
                                // Without break, C# would refuse the fall-through. Each case ends
                                // here after filling the list from its one table.
                                break;

                            //tickets de vente

                            case 2:
                                // Tickets use the same customer filter and column flag as
                                // invoices, reading the ctickets table and its cticketdate.
                                ShowClient = true;
                                if (datedebut != null && datefin != null)
                                {
                                    // Inclusive range on cticketdate's date part, with the
                                    // optional clientid test and the totalqte gate.
                                    foreach (var ticket in mycontext.ctickets.Where(m => m.totalqte > 0 && (cltid > 0 ? m.clientid == cltid : true) && m.cticketdate.Date >= Convert.ToDateTime(datedebut).Date && m.cticketdate.Date <= Convert.ToDateTime(datefin).Date))
                                    {
                                        ViewDocumentInfo.Add(new MyDocumentInfo { id = ticket.cticketid, numero = ticket.cticketnumero, date = ticket.cticketdate, totalht = ticket.totalnetht, totalttc = ticket.totalttc });
                                    }
                                }
                                else if (datedebut != null)
                                {
                                    // Open-ended from the start day, with an unlimited end.
                                    foreach (var ticket in mycontext.ctickets.Where(m => m.totalqte > 0 && (cltid > 0 ? m.clientid == cltid : true) && m.cticketdate.Date >= Convert.ToDateTime(datedebut).Date))
                                    {
                                        ViewDocumentInfo.Add(new MyDocumentInfo { id = ticket.cticketid, numero = ticket.cticketnumero, date = ticket.cticketdate, totalht = ticket.totalnetht, totalttc = ticket.totalttc });
                                    }
                                }
                                else if (datefin != null)
                                {
                                    // Up to the end day inclusive, with an unlimited start.
                                    foreach (var ticket in mycontext.ctickets.Where(m => m.totalqte > 0 && (cltid > 0 ? m.clientid == cltid : true) && m.cticketdate.Date <= Convert.ToDateTime(datefin).Date))
                                    {
                                        ViewDocumentInfo.Add(new MyDocumentInfo { id = ticket.cticketid, numero = ticket.cticketnumero, date = ticket.cticketdate, totalht = ticket.totalnetht, totalttc = ticket.totalttc });
                                    }
                                }
                                else
                                {
                                    // No date bound: every ticket with a positive quantity, for
                                    // one customer or for all.
                                    foreach (var ticket in mycontext.ctickets.Where(m => m.totalqte > 0 && (cltid > 0 ? m.clientid == cltid : true)))
                                    {
                                        // Maps cticketid, cticketnumero and cticketdate into the
                                        // shared fields, and totalnetht into totalht.
                                        ViewDocumentInfo.Add(new MyDocumentInfo { id = ticket.cticketid, numero = ticket.cticketnumero, date = ticket.cticketdate, totalht = ticket.totalnetht, totalttc = ticket.totalttc });
                                    }

                                }
                                break;

                            //bon livraison de vente

                            case 3:
                                // Sales delivery notes come from cbls and also turn on the
                                // customer column.
                                ShowClient = true;
                                if (datedebut != null && datefin != null)
                                {
                                    // Both bounds are tested on cbldate.Date, so a note stamped
                                    // late on the end day still passes.
                                    foreach (var bl in mycontext.cbls.Where(m => m.totalqte > 0 && (cltid > 0 ? m.clientid == cltid : true) && m.cbldate.Date >= Convert.ToDateTime(datedebut).Date && m.cbldate.Date <= Convert.ToDateTime(datefin).Date))
                                    {
                                        ViewDocumentInfo.Add(new MyDocumentInfo { id = bl.cblid, numero = bl.cblnumero, date = bl.cbldate, totalht = bl.totalnetht, totalttc = bl.totalttc });
                                    }
                                }
                                else if (datedebut != null)
                                {
                                    // Start bound only, applied to cbldate.
                                    foreach (var bl in mycontext.cbls.Where(m => m.totalqte > 0 && (cltid > 0 ? m.clientid == cltid : true) && m.cbldate.Date >= Convert.ToDateTime(datedebut).Date))
                                    {
                                        ViewDocumentInfo.Add(new MyDocumentInfo { id = bl.cblid, numero = bl.cblnumero, date = bl.cbldate, totalht = bl.totalnetht, totalttc = bl.totalttc });
                                    }
                                }
                                else if (datefin != null)
                                {
                                    // End bound only, applied to cbldate.
                                    foreach (var bl in mycontext.cbls.Where(m => m.totalqte > 0 && (cltid > 0 ? m.clientid == cltid : true) && m.cbldate.Date <= Convert.ToDateTime(datefin).Date))
                                    {
                                        ViewDocumentInfo.Add(new MyDocumentInfo { id = bl.cblid, numero = bl.cblnumero, date = bl.cbldate, totalht = bl.totalnetht, totalttc = bl.totalttc });
                                    }
                                }
                                else
                                {
                                    // No date filter for delivery notes, only quantity and
                                    // customer.
                                    foreach (var bl in mycontext.cbls.Where(m => m.totalqte > 0 && (cltid > 0 ? m.clientid == cltid : true)))
                                    {
                                        // Fills id from cblid and numero from cblnumero.
                                        ViewDocumentInfo.Add(new MyDocumentInfo { id = bl.cblid, numero = bl.cblnumero, date = bl.cbldate, totalht = bl.totalnetht, totalttc = bl.totalttc });
                                    }

                                }
                                break;

                            //commandes de vente

                            case 4:
                                // Sales orders read ccommandes and show the customer column.
                                ShowClient = true;
                                if (datedebut != null && datefin != null)
                                {
                                    // The order date ccommandedate is compared by day on both
                                    // ends, so both boundary days are included.
                                    foreach (var ccommande in mycontext.ccommandes.Where(m =>m.totalqte > 0 && (cltid > 0 ? m.clientid == cltid : true) && m.ccommandedate.Date >= Convert.ToDateTime(datedebut).Date && m.ccommandedate.Date <= Convert.ToDateTime(datefin).Date))
                                    {
                                        ViewDocumentInfo.Add(new MyDocumentInfo { id = ccommande.ccommandeid, numero = ccommande.ccommandenumero, date = ccommande.ccommandedate, totalht = ccommande.totalnetht, totalttc = ccommande.totalttc });
                                    }
                                }
                                else if (datedebut != null)
                                {
                                    // Orders from the start day onward.
                                    foreach (var ccommande in mycontext.ccommandes.Where(m =>m.totalqte > 0 && (cltid > 0 ? m.clientid == cltid : true) && m.ccommandedate.Date >= Convert.ToDateTime(datedebut).Date))
                                    {
                                        ViewDocumentInfo.Add(new MyDocumentInfo { id = ccommande.ccommandeid, numero = ccommande.ccommandenumero, date = ccommande.ccommandedate, totalht = ccommande.totalnetht, totalttc = ccommande.totalttc });
                                    }
                                }
                                else if (datefin != null)
                                {
                                    // Orders up to and including the end day.
                                    foreach (var ccommande in mycontext.ccommandes.Where(m =>m.totalqte > 0 && (cltid > 0 ? m.clientid == cltid : true) && m.ccommandedate.Date <= Convert.ToDateTime(datefin).Date))
                                    {
                                        ViewDocumentInfo.Add(new MyDocumentInfo { id = ccommande.ccommandeid, numero = ccommande.ccommandenumero, date = ccommande.ccommandedate, totalht = ccommande.totalnetht, totalttc = ccommande.totalttc });
                                    }
                                }
                                else
                                {
                                    // All orders with a positive quantity, optionally for one
                                    // customer.
                                    foreach (var ccommande in mycontext.ccommandes.Where(m =>m.totalqte > 0 && (cltid > 0 ? m.clientid == cltid : true)))
                                    {
                                        // Order rows fill the same five fields as invoices and
                                        // delivery notes, so one grid layout serves all customer
                                        // types.
                                        ViewDocumentInfo.Add(new MyDocumentInfo { id = ccommande.ccommandeid, numero = ccommande.ccommandenumero, date = ccommande.ccommandedate, totalht = ccommande.totalnetht, totalttc = ccommande.totalttc });
                                    }

                                }
                                break;

                            //factures d'achat

                            case 5:

                                // Supplier cases don't set ShowClient, so it stays false from the
                                // reset above, and cltid is never read here.
                                if (datedebut != null && datefin != null)
                                {
                                    // Supplier filtering mirrors the customer one on
                                    // fournisseurid: frsid 7 keeps only supplier 7's invoices, and
                                    // frsid 0 keeps every supplier's.
                                    foreach (var frfacture in mycontext.ffactures.Where(m => m.totalqte > 0 && (frsid > 0 ? m.fournisseurid == frsid : true) && m.ffacturedate.Date >= Convert.ToDateTime(datedebut).Date && m.ffacturedate.Date <= Convert.ToDateTime(datefin).Date))
                                    {
                                        // Purchase invoice columns ffactureid, ffacturenumero and
                                        // ffacturedate fill the shared fields. totalht again comes
                                        // from totalnetht.
                                        ViewDocumentInfo.Add(new MyDocumentInfo { id = frfacture.ffactureid, numero = frfacture.ffacturenumero, date = frfacture.ffacturedate, totalht = frfacture.totalnetht, totalttc = frfacture.totalttc });
                                    }
                                }
                                else if (datedebut != null)
                                {
                                    // Start bound only, on ffacturedate's date part.
                                    foreach (var frfacture in mycontext.ffactures.Where(m => m.totalqte > 0 && (frsid > 0 ? m.fournisseurid == frsid : true) && m.ffacturedate.Date >= Convert.ToDateTime(datedebut).Date))
                                    {
                                        ViewDocumentInfo.Add(new MyDocumentInfo { id = frfacture.ffactureid, numero = frfacture.ffacturenumero, date = frfacture.ffacturedate, totalht = frfacture.totalnetht, totalttc = frfacture.totalttc });
                                    }
                                }
                                else if (datefin != null)
                                {
                                    // End bound only, on ffacturedate's date part.
                                    foreach (var frfacture in mycontext.ffactures.Where(m => m.totalqte > 0 && (frsid > 0 ? m.fournisseurid == frsid : true) && m.ffacturedate.Date <= Convert.ToDateTime(datefin).Date))
                                    {
                                        ViewDocumentInfo.Add(new MyDocumentInfo { id = frfacture.ffactureid, numero = frfacture.ffacturenumero, date = frfacture.ffacturedate, totalht = frfacture.totalnetht, totalttc = frfacture.totalttc });
                                    }
                                }
                                else
                                {
                                    // No dates: every purchase invoice with a positive quantity
                                    // for the chosen supplier or for all.
                                    foreach (var frfacture in mycontext.ffactures.Where(m =>  m.totalqte > 0 && (frsid > 0 ? m.fournisseurid == frsid : true)))
                                    {
                                        ViewDocumentInfo.Add(new MyDocumentInfo { id = frfacture.ffactureid, numero = frfacture.ffacturenumero, date = frfacture.ffacturedate, totalht = frfacture.totalnetht, totalttc = frfacture.totalttc });
                                    }

                                }
                                break;

                            //bon livraison d'achat

                            case 6:

                                // Purchase delivery notes read fbls and apply the same four date
                                // branches, keyed on fbldate.
                                if (datedebut != null && datefin != null)
                                {
                                    // Inclusive day range on fbldate plus the optional supplier
                                    // test.
                                    foreach (var frbl in mycontext.fbls.Where(m => m.totalqte > 0 && (frsid > 0 ? m.fournisseurid == frsid : true) && m.fbldate.Date >= Convert.ToDateTime(datedebut).Date && m.fbldate.Date <= Convert.ToDateTime(datefin).Date))
                                    {
                                        ViewDocumentInfo.Add(new MyDocumentInfo { id = frbl.fblid, numero = frbl.fblnumero, date = frbl.fbldate, totalht = frbl.totalnetht, totalttc = frbl.totalttc });
                                    }
                                }
                                else if (datedebut != null)
                                {
                                    // From the start day onward.
                                    foreach (var frbl in mycontext.fbls.Where(m =>m.totalqte > 0 && (frsid > 0 ? m.fournisseurid == frsid : true) && m.fbldate.Date >= Convert.ToDateTime(datedebut).Date))
                                    {
                                        ViewDocumentInfo.Add(new MyDocumentInfo { id = frbl.fblid, numero = frbl.fblnumero, date = frbl.fbldate, totalht = frbl.totalnetht, totalttc = frbl.totalttc });
                                    }
                                }
                                else if (datefin != null)
                                {
                                    // Up to the end day inclusive.
                                    foreach (var frbl in mycontext.fbls.Where(m =>  m.totalqte > 0 && (frsid > 0 ? m.fournisseurid == frsid : true) && m.fbldate.Date <= Convert.ToDateTime(datefin).Date))
                                    {
                                        ViewDocumentInfo.Add(new MyDocumentInfo { id = frbl.fblid, numero = frbl.fblnumero, date = frbl.fbldate, totalht = frbl.totalnetht, totalttc = frbl.totalttc });
                                    }
                                }
                                else
                                {
                                    // No date filter, only quantity and supplier.
                                    foreach (var frbl in mycontext.fbls.Where(m => m.totalqte > 0 && (frsid > 0 ? m.fournisseurid == frsid : true)))
                                    {
                                        // Maps fblid, fblnumero and fbldate to id, numero and
                                        // date.
                                        ViewDocumentInfo.Add(new MyDocumentInfo { id = frbl.fblid, numero = frbl.fblnumero, date = frbl.fbldate, totalht = frbl.totalnetht, totalttc = frbl.totalttc });
                                    }

                                }
                                break;

                            //commandes  d  'achat

                            case 7:

                                // Purchase orders read fcommandes and are filtered by
                                // fcommandedate and fournisseurid.
                                if (datedebut != null && datefin != null)
                                {
                                    // Both days included; times within the day are ignored because
                                    // only Date is compared.
                                    foreach (var frcommande in mycontext.fcommandes.Where(m => m.totalqte > 0 && (frsid > 0 ? m.fournisseurid == frsid : true) && m.fcommandedate.Date >= Convert.ToDateTime(datedebut).Date && m.fcommandedate.Date <= Convert.ToDateTime(datefin).Date))
                                    {
                                        ViewDocumentInfo.Add(new MyDocumentInfo { id = frcommande.fcommandeid, numero = frcommande.fcommandenumero, date = frcommande.fcommandedate, totalht = frcommande.totalnetht, totalttc = frcommande.totalttc });
                                    }
                                }
                                else if (datedebut != null)
                                {
                                    // Start bound only.
                                    foreach (var frcommande in mycontext.fcommandes.Where(m =>m.totalqte > 0 && (frsid > 0 ? m.fournisseurid == frsid : true) && m.fcommandedate.Date >= Convert.ToDateTime(datedebut).Date))
                                    {
                                        ViewDocumentInfo.Add(new MyDocumentInfo { id = frcommande.fcommandeid, numero = frcommande.fcommandenumero, date = frcommande.fcommandedate, totalht = frcommande.totalnetht, totalttc = frcommande.totalttc });
                                    }
                                }
                                else if (datefin != null)
                                {
                                    // End bound only.
                                    foreach (var frcommande in mycontext.fcommandes.Where(m =>m.totalqte > 0 && (frsid > 0 ? m.fournisseurid == frsid : true) && m.fcommandedate.Date <= Convert.ToDateTime(datefin).Date))
                                    {
                                        ViewDocumentInfo.Add(new MyDocumentInfo { id = frcommande.fcommandeid, numero = frcommande.fcommandenumero, date = frcommande.fcommandedate, totalht = frcommande.totalnetht, totalttc = frcommande.totalttc });
                                    }
                                }
                                else
                                {
                                    // Every purchase order with a positive quantity, optionally
                                    // for one supplier.
                                    foreach (var frcommande in mycontext.fcommandes.Where(m =>m.totalqte > 0 && (frsid > 0 ? m.fournisseurid == frsid : true)))
                                    {
                                        // Order rows map fcommandeid, fcommandenumero and
                                        // fcommandedate, with the same two totals.
                                        ViewDocumentInfo.Add(new MyDocumentInfo { id = frcommande.fcommandeid, numero = frcommande.fcommandenumero, date = frcommande.fcommandedate, totalht = frcommande.totalnetht, totalttc = frcommande.totalttc });
                                    }

                                }
                                break;

                            //bon livraison de transfert

                            case 9:
                                // Transfer delivery notes are filtered by clientid like the sales
                                // types, so they turn on the customer column and use cltid, not
                                // frsid.
                                ShowClient = true;
                                if (datedebut != null && datefin != null)
                                {
                                    // Inclusive day range on cbltdate with the optional customer
                                    // test.
                                    foreach (var cblt in mycontext.cblts.Where(m =>m.totalqte > 0 && (cltid > 0 ? m.clientid == cltid : true) && m.cbltdate.Date >= Convert.ToDateTime(datedebut).Date && m.cbltdate.Date <= Convert.ToDateTime(datefin).Date))
                                    {
                                        ViewDocumentInfo.Add(new MyDocumentInfo { id = cblt.cbltid, numero = cblt.cbltnumero, date = cblt.cbltdate, totalht = cblt.totalnetht, totalttc = cblt.totalttc });
                                    }
                                }
                                else if (datedebut != null)
                                {
                                    // From the start day onward on cbltdate.
                                    foreach (var cblt in mycontext.cblts.Where(m =>m.totalqte > 0 && (cltid > 0 ? m.clientid == cltid : true) && m.cbltdate.Date >= Convert.ToDateTime(datedebut).Date))
                                    {
                                        ViewDocumentInfo.Add(new MyDocumentInfo { id = cblt.cbltid, numero = cblt.cbltnumero, date = cblt.cbltdate, totalht = cblt.totalnetht, totalttc = cblt.totalttc });
                                    }
                                }
                                else if (datefin != null)
                                {
                                    // Up to the end day inclusive on cbltdate.
                                    foreach (var cblt in mycontext.cblts.Where(m =>  m.totalqte > 0 && (cltid > 0 ? m.clientid == cltid : true) && m.cbltdate.Date <= Convert.ToDateTime(datefin).Date))
                                    {
                                        ViewDocumentInfo.Add(new MyDocumentInfo { id = cblt.cbltid, numero = cblt.cbltnumero, date = cblt.cbltdate, totalht = cblt.totalnetht, totalttc = cblt.totalttc });
                                    }
                                }
                                else
                                {
                                    // No date bound: every transfer note with a positive quantity,
                                    // for one customer or all.
                                    foreach (var cblt in mycontext.cblts.Where(m => m.totalqte > 0 && (cltid > 0 ? m.clientid == cltid : true)))
                                    {
                                        // Maps cbltid, cbltnumero and cbltdate into the shared
                                        // fields.
                                        ViewDocumentInfo.Add(new MyDocumentInfo { id = cblt.cbltid, numero = cblt.cbltnumero, date = cblt.cbltdate, totalht = cblt.totalnetht, totalttc = cblt.totalttc });
                                    }

                                }
                                // An id with no case here, such as 8, matches nothing. The list
                                // stays empty, ShowClient stays false and the notifications below
                                // still fire.
                                break;
                        }

                        // Raised by name, so the string must match the property exactly. A rename
                        // that misses it leaves the grid bound to stale data with no error.
                        RaisePropertyChanged("ViewDocumentInfo");
                        // Sent after the list so the column flag and the rows reach the view from
                        // the same call.
                        RaisePropertyChanged("ShowClient");
                    }
                    catch (Exception e)
                    {
                        // Only the exception's message is shown. The stack trace is dropped and
                        // the caller carries on as if the call had returned normally.
                        DXMessageBox.Show(e.Message);
                    }                    
                }
               
            }
            catch (Exception ex)
            {
                // Shows the message the same way as the inner handler, so the user sees no
                // difference between the two failure paths.
                DXMessageBox.Show(ex.Message);
            }

            
        }
    }
}
