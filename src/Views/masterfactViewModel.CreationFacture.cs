/*
 * Turns a source sales document (a quote, an order or a delivery note, chosen by Mytypeid) into a
 * new customer invoice with its lines. It reads the source header through a dynamic info query on
 * the shared mycontext, then writes the invoice and its lines through a fresh departmentContext
 * inside one database transaction. For each line it may reset tax rates from the product table and
 * recompute its amounts. For orders and delivery notes it also marks the source as transferred and
 * can move its payments onto the invoice. On success it opens the invoice in a tab and closes the
 * current window.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Core;
using Galvalia.Models;
using Galvalia.ViewModels;
using DevExpress.Mvvm;
using DevExpress.Mvvm.ViewModel;
using Galvalia.Model;
using System.Windows.Shell;
using static Microsoft.EntityFrameworkCore.DbLoggerCategory.Database;
using Microsoft.EntityFrameworkCore.Migrations;
using Galvalia.Common;
using Microsoft.EntityFrameworkCore;
using System;
using Syncfusion.XlsIO;
using System.Linq;
using Syncfusion.UI.Xaml.Grid;
using DevExpress.Xpf.Grid;
using Syncfusion.Windows.Shared;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using MahApps.Metro.Controls;
using Syncfusion;
using Microsoft.Win32;
using DevExpress.Xpf.Editors;
using Syncfusion.Windows.Controls.Grid;
using System.Net.Http.Json;
using System.Diagnostics.Metrics;
using System.Runtime.CompilerServices;
using DevExpress.Utils;
using System.Windows.Media.Animation;
using Microsoft.Web.WebView2.Core;

using System.Windows.Forms.Integration;


namespace Galvalia.Views
{
    public partial class masterfactViewModel : ViewModelBase
    {
        /// <summary>
        /// Reads view-model state set before the call: Mymodeid, Mytypefactureid, Mysiteid,
        /// Mytypeid, Mydocumentid and Mydate. It also reads the detail collections and mydbinit
        /// settings, and writes the initmode field. Its result is the persisted invoice and the tab
        /// opened for it.
        /// </summary>
        private void createfacture()
        {
            // This outer try catches failures outside the per-case transactions, such as a null
            // modepiece, a missing dynamic member or a failure opening the invoice view. These are
            // shown with DXMessageBox instead of System.Windows.MessageBox.
            try
            {
                // The payment mode the user picked for the invoice. Its flags decide the stamp
                // duty here and the tax reset in the line loop below. If no row matches,
                // FirstOrDefault gives null and the next line throws into the outer catch.
                modepiece modepiece = mycontext.modepieces.Where(x => x.modepieceid == Mymodeid).FirstOrDefault();
                // A mode flagged istimbre gets a zero stamp duty; any other mode takes the
                // company-wide amount from mydbinit.mysociete.
                decimal droittimbre = modepiece.istimbre ? 0 : mydbinit.mysociete.droittimbre;
                // The mode's avsurimpot value is copied unchanged into each invoice header as
                // avimpot.
                decimal AV = modepiece.avsurimpot;
                long number = 0;
                long newdocid = 0;
                // typef stays null unless an invoice type was chosen, so a zero or negative
                // Mytypefactureid saves a null typefactureid rather than 0.
                int? typef = null;
                if (Mytypefactureid > 0)
                {
                    typef = Mytypefactureid;
                }
                // The number is computed once, before any transaction, by reading existing
                // invoices without tracking. It is scoped to the current calendar year and
                // Mysiteid. It is only split by invoice type when both an invoice type is chosen
                // and mydbinit.typecommandeid is positive; otherwise type 0 is passed. For
                // example, Mytypefactureid 2 with typecommandeid 0 numbers within type 0.
                long numfacture = 0;
                //la fonction Number qui retourne le num
                if (Mytypefactureid > 0 && mydbinit.typecommandeid > 0)
                    numfacture = cfacture.Getnumber(mycontext.cfactures.AsNoTracking(), DateTime.Now.Year, Mytypefactureid, Mysiteid);

                else
                    numfacture = cfacture.Getnumber(mycontext.cfactures.AsNoTracking(), DateTime.Now.Year, 0, Mysiteid);

                // One typed line list per source kind; only the list of the active switch case is
                // filled.
                List<detcdevis> z;
                List<detcc> z1;
                List<detcbl> z2;

                // Each case follows the same order: load the source header, pick the lines, stop
                // if there are none, then save the header and save the lines. The order and
                // delivery-note cases then add their extra SQL before committing.
                switch (Mytypeid)
                {
                    case 0: //Devis
                        // GetdevisInfo returns a projection read through dynamic, so every member
                        // used below (clientid, siteid, totals and so on) is bound at run time. A
                        // misspelt or missing member throws into the outer catch. A missing quote
                        // gives null and also fails at the next member access.
                        dynamic rece = cdevis.GetdevisInfo(mycontext.cdeviss.Where(x => x.cdevisid == Mydocumentid)).FirstOrDefault();
                        // Remembers the source document's payment mode. The line loop compares it
                        // with Mymodeid to decide whether tax rates must be reset.
                        initmode = rece.modepieceid;
                        // Only in-memory quote lines with a positive remaining quantity are
                        // invoiced, in their display order. ToList copies references, so the
                        // changes to qte, taxes and totals made in the loop also show on the items
                        // in Detaildevis.
                        z = Detaildevis.Where(x => x.qtereste > 0).OrderBy(x => x.ordre).ToList();
                        // With nothing left to invoice the method returns at once. No invoice is
                        // created, no tab opens and CloseWindow is not called, so the window stays
                        // open.
                        if (z == null || !z.Any())
                            return;
                        // A separate context is used for all writes, so the transaction and change
                        // tracking stay apart from mycontext. The using block disposes it after
                        // commit or rollback.
                        using (var context = new departmentContext())
                        {
                            try
                            {
                                // Both SaveChanges calls below run inside this transaction, so a
                                // failure on any line rolls back the header as well.
                                context.Database.BeginTransaction();
                                // Header totals are copied from the source quote as they are, not
                                // summed from the recomputed lines, and netapayer starts equal to
                                // totalttc. The quote link is kept through cdevisid, and the quote
                                // number is stored as text in numerointerne.
                                cfacture Facf = new cfacture
                                {
                                    cfacturenumero = numfacture,
                                    cfacturedate = Mydate,
                                    datecreation = DateTime.Now.Date,
                                    clientid = rece.clientid,
                                    etatfactureid = 1,
                                    numerointerne = rece.cdevisnumero.ToString(),
                                    modepieceid = Mymodeid,
                                    typefactureid = typef,
                                    cdevisid = rece.cdevisid,
                                    siteid = (int)rece.siteid,
                                    totalbrutht = rece.totalbrutht,   //tot ht
                                    totalnetht = rece.totalnetht,
                                    remise = rece.remise,
                                    totalqte = rece.totalqte,
                                    vremise = rece.vremise,
                                    totalttc = rece.totalttc,
                                    totaltva = rece.totaltva,
                                    netapayer = rece.totalttc,
                                    droittimbre = droittimbre,
                                    tauxrs = mydbinit.mysociete.tauxrs,
                                    deviseid = rece.deviseid,
                                    libelleimport1 = rece.libelleimport1,
                                    libelleimport2 = rece.libelleimport2,
                                    libelleimport3 = rece.libelleimport3,
                                    valeurimport1 = rece.valeurimport1,
                                    valeurimport2 = rece.valeurimport2,
                                    valeurimport3 = rece.valeurimport3,
                                    raison = rece.raison,
                                    employeeid = rece.employeeid,
                                    avimpot =AV,
                                    description = rece.description,
                                    mfclient = rece.mfclient,
                                    adresseclient = rece.adresseclient,
                                    vehiculelibelle = rece.vehiculelibelle,
                                    chauffeurlibelle = rece.chauffeurlibelle,
                                    trajet = rece.trajet,
                                    chauffeurid = rece.chauffeurid,
                                    vehiculeid = rece.vehiculeid,
                                };
                                context.cfactures.Add(Facf);
                                // This first save is needed so the database assigns
                                // Facf.cfactureid. Every detail row below uses that id as its
                                // foreign key, and without this save they would carry 0.
                                context.SaveChanges();

                                foreach (var product in z)
                                {
                                    // Each quote line is invoiced for exactly its remaining
                                    // quantity, which overwrites the line's own qte.
                                    product.qte = product.qtereste;
                                    // Rates are only reset when the invoice's payment mode differs
                                    // from the source document's. With the same mode, the line
                                    // keeps the taxe1, taxe2 and tva it already had.
                                    if (initmode != Mymodeid)
                                    {
                                        // Both flags set gives a line with no taxe1, taxe2 or tva
                                        // at all. The branches below are checked in order, so this
                                        // case has to come first.
                                        if (modepiece.istaxe && modepiece.istva)
                                        {
                                            product.taxe1 = 0;
                                            product.taxe2 = 0;
                                            product.tva = 0;

                                        }
                                        else if (modepiece.istva)
                                        {
                                            // Only istva set: taxe1 and taxe2 come from the
                                            // product's dcvente and fodecvente, and tva is zero. A
                                            // missing product makes pt1 null and throws, which
                                            // rolls back the whole invoice.
                                            var pt1 = context.produits.AsNoTracking().Where(x => x.produitid == product.produitid).FirstOrDefault();
                                            product.taxe1 = pt1.dcvente;
                                            product.taxe2 = pt1.fodecvente;
                                            product.tva = 0;
                                        }
                                        else if (modepiece.istaxe)
                                        {

                                            // Only istaxe set: taxe1 and taxe2 are zero and tva
                                            // comes from the product's tvavente.
                                            var pt1 = context.produits.AsNoTracking().Where(x => x.produitid == product.produitid).FirstOrDefault();
                                            product.taxe1 = 0;
                                            product.taxe2 = 0;
                                            product.tva = pt1.tvavente;
                                        }
                                        else
                                        {
                                            // Neither flag set: all three rates are reloaded from
                                            // the product, so any rate edited on the source line
                                            // is replaced.
                                            var pt1 = context.produits.AsNoTracking().Where(x => x.produitid == product.produitid).FirstOrDefault();
                                            product.taxe1 = pt1.dcvente;
                                            product.taxe2 = pt1.fodecvente;
                                            product.tva = pt1.tvavente;
                                        }
                                    }
                                    // Gross line amount before discount, e.g. ht 100 and qte 2
                                    // give 200.
                                    product.totalht = product.ht * product.qte;
                                    // remise is a percentage discount. With remise 10, 200 becomes
                                    // 200 × 0.9 = 180.
                                    product.totalhtnet = product.ht * product.qte * (1 - (product.remise / 100));
                                    // The extra taxes are charged on the discounted amount: taxe1
                                    // 1 gives vtaxe1 = 180 × 1 / 100 = 1.8.
                                    product.vtaxe1 = product.totalhtnet * product.taxe1 / 100;
                                    product.vtaxe2 = product.totalhtnet * product.taxe2 / 100;
                                    // VAT is charged on the discounted amount already raised by
                                    // taxe1 and taxe2. With taxe1 1, taxe2 0 and tva 19: 180 ×
                                    // 1.01 × 0.19 = 34.542.
                                    product.vtva = product.totalhtnet * (1 + ((product.taxe1 + product.taxe2) / 100)) * product.tva / 100;
                                    // The unit price including all taxes, before discount: 100 ×
                                    // 1.01 × 1.19 = 120.19.
                                    product.ttc = product.ht * (1 + ((product.taxe1 + product.taxe2) / 100)) * (1 + (product.tva / 100));
                                    // The gross line total including taxes, with no discount: 200
                                    // × 1.2019 = 240.38.
                                    product.totalttc = product.totalht * (1 + ((product.taxe1 + product.taxe2) / 100)) * (1 + (product.tva / 100));
                                    // The discounted line total including taxes: 180 × 1.2019 =
                                    // 216.342. It equals totalhtnet + vtaxe1 + vtaxe2 + vtva, that
                                    // is 180 + 1.8 + 0 + 34.542.
                                    product.totalttcnet = product.totalhtnet * (1 + ((product.taxe1 + product.taxe2) / 100)) * (1 + (product.tva / 100));
                                    // Each invoice line keeps detcdevisid so it can be traced to
                                    // its quote line. taxe3, taxe4 and their values are copied
                                    // without being recomputed, and siteid and date come from the
                                    // header.
                                    context.detcfactures.Add(new detcfacture
                                    {
                                        cfactureid = Facf.cfactureid,
                                        produitid = product.produitid,
                                        produit2id = product.produit2id,
                                        taxefamilleid = product.taxefamilleid,
                                        qte = product.qte,
                                        ht = product.ht,
                                        ttc = product.ttc,
                                        totalht = product.totalht,
                                        totalhtnet = product.totalhtnet,
                                        totalttc = product.totalttc,
                                        totalttcnet = product.totalttcnet,
                                        remise = product.remise,
                                        remise2 = product.remise2,
                                        tva = product.tva,
                                        vtva = product.vtva,
                                        taxe1 = product.taxe1,
                                        vtaxe1 = product.vtaxe1,
                                        taxe2 = product.taxe2,
                                        vtaxe2 = product.vtaxe2,
                                        taxe3 = product.taxe3,
                                        vtaxe3 = product.vtaxe3,
                                        taxe4 = product.taxe4,
                                        vtaxe4 = product.vtaxe4,
                                        detcdevisid = product.detcdevisid,
                                        siteid = (int)rece.siteid,
                                        date = Facf.cfacturedate,
                                        poidbrut = product.poidbrut,
                                        poidnet = product.poidnet,
                                        ordre = product.ordre,
                                        description = product.description,
                                        htachat = product.htachat,
                                        ttcachat = product.ttcachat,
                                        uniteventeid = product.uniteventeid,
                                    });


                                }
                                // Saves all added lines in one batch, still inside the open
                                // transaction.
                                context.SaveChanges();
                                // newdocid and number are what the code after the switch uses to
                                // open the invoice tab.
                                newdocid = Facf.cfactureid;
                                number = Facf.cfacturenumero;
                                // Unlike the order and delivery-note cases, nothing is written
                                // back to the quote or its payments before commit.
                                context.Database.CommitTransaction();
                            }
                            catch (Exception ex)
                            {
                                // Rolls back the header and all lines, then shows the error.
                                // Execution goes on after the switch, and CloseWindow still runs.
                                context.Database.RollbackTransaction();
                                System.Windows.MessageBox.Show(ex.Message);
                            }


                        }
                        break;
                    case 1://bc
                        // Same flow as the quote case, reading the order header through
                        // GetcommandeInfo as a dynamic.
                        dynamic commande = ccommande.GetcommandeInfo(mycontext.ccommandes.Where(x => x.ccommandeid == Mydocumentid)).FirstOrDefault();
                        initmode = commande.modepieceid;
                        // The lines come from the in-memory Detailbls collection, filtered to
                        // positive remaining quantity and sorted by ordre. As in the quote case,
                        // the loop changes those same items.
                        z1 = Detailbls.Where(x => x.qtereste > 0).OrderBy(x => x.ordre).ToList();
                        // An order with nothing remaining ends the method without creating an
                        // invoice or closing the window.
                        if (z1 == null || !z1.Any())
                            return;
                        using (var context = new departmentContext())
                        {
                            try
                            {
                                context.Database.BeginTransaction();
                                // Compared with the quote case, this header also takes
                                // modalitereglementid from the order and links back through
                                // ccommandeid. It carries no devise, import labels or customer
                                // address fields.
                                cfacture Facf = new cfacture
                                {
                                    cfacturenumero = numfacture,
                                    cfacturedate = Mydate,
                                    datecreation = DateTime.Now.Date,
                                    clientid = commande.clientid,
                                    etatfactureid = 1,
                                    numerointerne = commande.ccommandenumero.ToString(),
                                    modepieceid = Mymodeid,
                                    typefactureid = typef,
                                    siteid = (int)commande.siteid,
                                    totalbrutht = commande.totalbrutht,   //tot ht
                                    totalnetht = commande.totalnetht,
                                    remise = commande.remise,
                                    totalqte = commande.totalqte,
                                    vremise = commande.vremise,
                                    totalttc = commande.totalttc,
                                    totaltva = commande.totaltva,
                                    netapayer = commande.totalttc,
                                    raison = commande.raison,
                                    droittimbre = droittimbre,
                                    tauxrs = mydbinit.mysociete.tauxrs,
                                    avimpot = AV,
                                    description = commande.description,
                                    employeeid = commande.employeeid,
                                    modalitereglementid = commande.modalitereglementid,//commmande
                                    ccommandeid = commande.ccommandeid,
                                    chauffeurid = commande.chauffeurid,
                                    vehiculeid = commande.vehiculeid,
                                };
                                context.cfactures.Add(Facf);
                                // Saves the header first so Facf.cfactureid exists for the line
                                // foreign keys.
                                context.SaveChanges();

                                foreach (var product in z1)
                                {
                                    // As with quotes, each line is invoiced for its remaining
                                    // quantity.
                                    product.qte = product.qtereste;
                                    // The same four-way tax reset as the quote case applies,
                                    // driven by the chosen mode's istaxe and istva flags.
                                    if (initmode != Mymodeid)
                                    {
                                        if (modepiece.istaxe && modepiece.istva)
                                        {
                                            product.taxe1 = 0;
                                            product.taxe2 = 0;
                                            product.tva = 0;

                                        }
                                        else if (modepiece.istva)
                                        {
                                            var pt1 = context.produits.AsNoTracking().Where(x => x.produitid == product.produitid).FirstOrDefault();
                                            product.taxe1 = pt1.dcvente;
                                            product.taxe2 = pt1.fodecvente;
                                            product.tva = 0;
                                        }
                                        else if (modepiece.istaxe)
                                        {

                                            var pt1 = context.produits.AsNoTracking().Where(x => x.produitid == product.produitid).FirstOrDefault();
                                            product.taxe1 = 0;
                                            product.taxe2 = 0;
                                            product.tva = pt1.tvavente;
                                        }
                                        else
                                        {
                                            var pt1 = context.produits.AsNoTracking().Where(x => x.produitid == product.produitid).FirstOrDefault();
                                            product.taxe1 = pt1.dcvente;
                                            product.taxe2 = pt1.fodecvente;
                                            product.tva = pt1.tvavente;
                                        }
                                    }
                                    // The line amounts use the same formulas as the quote case,
                                    // for example 100 × 2 with 10% discount giving 180 net.
                                    product.totalht = product.ht * product.qte;
                                    product.totalhtnet = product.ht * product.qte * (1 - (product.remise / 100));
                                    product.vtaxe1 = product.totalhtnet * product.taxe1 / 100;
                                    product.vtaxe2 = product.totalhtnet * product.taxe2 / 100;
                                    product.vtva = product.totalhtnet * (1 + ((product.taxe1 + product.taxe2) / 100)) * product.tva / 100;
                                    product.ttc = product.ht * (1 + ((product.taxe1 + product.taxe2) / 100)) * (1 + (product.tva / 100));
                                    product.totalttc = product.totalht * (1 + ((product.taxe1 + product.taxe2) / 100)) * (1 + (product.tva / 100));
                                    product.totalttcnet = product.totalhtnet * (1 + ((product.taxe1 + product.taxe2) / 100)) * (1 + (product.tva / 100));
                                    context.detcfactures.Add(new detcfacture
                                    {
                                        cfactureid = Facf.cfactureid,
                                        produitid = product.produitid,
                                        produit2id = product.produit2id,
                                        taxefamilleid = product.taxefamilleid,
                                        qte = product.qte,
                                        ht = product.ht,
                                        ttc = product.ttc,
                                        totalht = product.totalht,
                                        totalhtnet = product.totalhtnet,
                                        totalttc = product.totalttc,
                                        totalttcnet = product.totalttcnet,
                                        remise = product.remise,
                                        remise2 = product.remise2,
                                        tva = product.tva,
                                        vtva = product.vtva,
                                        taxe1 = product.taxe1,
                                        vtaxe1 = product.vtaxe1,
                                        taxe2 = product.taxe2,
                                        vtaxe2 = product.vtaxe2,
                                        taxe3 = product.taxe3,
                                        vtaxe3 = product.vtaxe3,
                                        taxe4 = product.taxe4,
                                        vtaxe4 = product.vtaxe4,
                                        detccid = product.detccid,
                                        siteid = (int)commande.siteid,
                                        date = Facf.cfacturedate,
                                        ordre = product.ordre,
                                        description = product.description,
                                        htachat = product.htachat,
                                        ttcachat = product.ttcachat,
                                        uniteventeid = product.uniteventeid
                                    });


                                }
                                // Lines are saved before the raw SQL below, so every change
                                // commits or rolls back together.
                                context.SaveChanges();
                                newdocid = Facf.cfactureid;
                                number = Facf.cfacturenumero;
                                // A mydbinit setting decides whether the order's payments move to
                                // the new invoice or only the order is marked as transferred.
                                if (mydbinit.transfertreglementauto)
                                {
                                    // Retags the payment headers attached to the order (typeid 3,
                                    // documentid = order id) to typeid 0 and the new invoice id.
                                    // The {0} and {1} placeholders are sent as database parameters
                                    // by ExecuteSqlRaw.
                                    context.Database.ExecuteSqlRaw("update creglements set typeid=0,documentid={0} where typeid=3 and documentid={1}", Facf.cfactureid, Mydocumentid);
                                    // Retags payment headers with documentid 0 whose details point
                                    // at this order. This has to run before the next statement,
                                    // because once the details are rewritten the subquery would no
                                    // longer find them.
                                    context.Database.ExecuteSqlRaw("update creglements set typeid=0 where typeid=3  and documentid=0 and creglementid in(select creglementid from creglementdets where typeid=3 and documentid={0})", Mydocumentid);
                                    // Moves the payment detail rows from the order to the new
                                    // invoice under typeid 0.
                                    context.Database.ExecuteSqlRaw("update creglementdets set typeid=0,documentid={0} where typeid=3 and documentid={1}", Facf.cfactureid, Mydocumentid);
                                    // Marks the order as transferred and clears its acompte, since
                                    // its payments now sit on the invoice.
                                    context.Database.ExecuteSqlRaw("update ccommandes set transfere=true,acompte=0 where ccommandeid={0}", Mydocumentid);

                                }
                                else
                                    context.Database.ExecuteSqlRaw("update ccommandes set transfere=true where ccommandeid={0}", Mydocumentid);
                                // Commits the invoice, its lines and the SQL updates together; all
                                // of them ran on this context's open transaction.
                                context.Database.CommitTransaction();
                            }
                            catch (Exception ex)
                            {
                                // A failure anywhere above, including the raw SQL, is rolled back
                                // and shown. The method then goes on to the code after the switch.
                                context.Database.RollbackTransaction();
                                System.Windows.MessageBox.Show(ex.Message);
                            }


                        }
                        break;
                    case 2://bl
                        // Delivery-note flow: the header comes from GetblInfo as a dynamic.
                        dynamic bl = cbl.GetblInfo(mycontext.cbls.Where(x => x.cblid == Mydocumentid)).FirstOrDefault();
                        // Keeps the delivery note's payment mode for the same tax-reset comparison
                        // used in the other cases.
                        initmode = bl.modepieceid;
                        // Unlike the other cases, the lines are read from the database by
                        // delivery-note id, not from an in-memory grid. No remaining-quantity
                        // filter is applied, and each line keeps its stored qte.
                        z2 = detcbl.GetProduitInfo(mycontext.detcbls.Where(x => x.cblid == Mydocumentid)).OrderBy(x => x.ordre).ToList();
                        // A delivery note with no lines ends the method without creating an
                        // invoice or closing the window.
                        if (z2 == null || !z2.Any())
                            return;
                        using (var context = new departmentContext())
                        {
                            try
                            {
                                context.Database.BeginTransaction();
                                // The header links back through cblid and copies
                                // modalitereglementid, vehiculeid and trajet from the delivery
                                // note. Its totals are taken as they are.
                                cfacture Facf = new cfacture
                                {
                                    cfacturenumero = numfacture,
                                    cfacturedate = Mydate,
                                    datecreation = DateTime.Now.Date,
                                    clientid = bl.clientid,
                                    etatfactureid = 1,
                                    numerointerne = bl.cblnumero.ToString(),
                                    modepieceid = Mymodeid,
                                    typefactureid = typef,
                                    cblid = bl.cblid,
                                    siteid = (int)bl.siteid,
                                    totalbrutht = bl.totalbrutht,   //tot ht
                                    totalnetht = bl.totalnetht,
                                    remise = bl.remise,
                                    totalqte = bl.totalqte,
                                    vremise = bl.vremise,
                                    totalttc = bl.totalttc,
                                    totaltva = bl.totaltva,
                                    netapayer = bl.totalttc,
                                    droittimbre = droittimbre,
                                    tauxrs = mydbinit.mysociete.tauxrs,
                                    raison = bl.raison,
                                    avimpot = AV,
                                    description = bl.description,
                                    employeeid = bl.employeeid,
                                    modalitereglementid = bl.modalitereglementid,
                                    vehiculeid = bl.vehiculeid,
                                    trajet = bl.trajet,
                                };

                                context.cfactures.Add(Facf);
                                context.SaveChanges();

                                foreach (var product in z2)
                                {
                                    // No qte override here: the stored delivery quantity is
                                    // invoiced, and only the tax rates may be reset when the
                                    // payment modes differ.
                                    if (initmode != Mymodeid)
                                    {
                                        if (modepiece.istaxe && modepiece.istva)
                                        {
                                            product.taxe1 = 0;
                                            product.taxe2 = 0;
                                            product.tva = 0;

                                        }
                                        else if (modepiece.istva)
                                        {
                                            var pt1 = context.produits.AsNoTracking().Where(x => x.produitid == product.produitid).FirstOrDefault();
                                            product.taxe1 = pt1.dcvente;
                                            product.taxe2 = pt1.fodecvente;
                                            product.tva = 0;
                                        }
                                        else if (modepiece.istaxe)
                                        {

                                            var pt1 = context.produits.AsNoTracking().Where(x => x.produitid == product.produitid).FirstOrDefault();
                                            product.taxe1 = 0;
                                            product.taxe2 = 0;
                                            product.tva = pt1.tvavente;
                                        }
                                        else
                                        {
                                            var pt1 = context.produits.AsNoTracking().Where(x => x.produitid == product.produitid).FirstOrDefault();
                                            product.taxe1 = pt1.dcvente;
                                            product.taxe2 = pt1.fodecvente;
                                            product.tva = pt1.tvavente;
                                        }
                                    }
                                    // Same amount formulas as the other cases, applied to the
                                    // delivery note's own quantities.
                                    product.totalht = product.ht * product.qte;
                                    product.totalhtnet = product.ht * product.qte * (1 - (product.remise / 100));
                                    product.vtaxe1 = product.totalhtnet * product.taxe1 / 100;
                                    product.vtaxe2 = product.totalhtnet * product.taxe2 / 100;
                                    product.vtva = product.totalhtnet * (1 + ((product.taxe1 + product.taxe2) / 100)) * product.tva / 100;
                                    product.ttc = product.ht * (1 + ((product.taxe1 + product.taxe2) / 100)) * (1 + (product.tva / 100));
                                    product.totalttc = product.totalht * (1 + ((product.taxe1 + product.taxe2) / 100)) * (1 + (product.tva / 100));
                                    product.totalttcnet = product.totalhtnet * (1 + ((product.taxe1 + product.taxe2) / 100)) * (1 + (product.tva / 100));
                                    context.detcfactures.Add(new detcfacture
                                    {
                                        cfactureid = Facf.cfactureid,
                                        produitid = product.produitid,
                                        produit2id = product.produit2id,
                                        taxefamilleid = product.taxefamilleid,
                                        qte = product.qte,
                                        ht = product.ht,
                                        ttc = product.ttc,
                                        totalht = product.totalht,
                                        totalhtnet = product.totalhtnet,
                                        totalttc = product.totalttc,
                                        totalttcnet = product.totalttcnet,
                                        remise = product.remise,
                                        remise2 = product.remise2,
                                        tva = product.tva,
                                        vtva = product.vtva,
                                        taxe1 = product.taxe1,
                                        vtaxe1 = product.vtaxe1,
                                        taxe2 = product.taxe2,
                                        vtaxe2 = product.vtaxe2,
                                        taxe3 = product.taxe3,
                                        vtaxe3 = product.vtaxe3,
                                        taxe4 = product.taxe4,
                                        vtaxe4 = product.vtaxe4,
                                        detcblid = product.detcblid,
                                        siteid = (int)bl.siteid,
                                        date = Facf.cfacturedate,
                                        ordre = product.ordre,
                                        description = product.description,
                                        htachat = product.htachat,
                                        ttcachat = product.ttcachat,
                                        uniteventeid = product.uniteventeid
                                    });

                                }
                                // Saves the lines before the payment updates so they all share the
                                // one transaction.
                                context.SaveChanges();
                                newdocid = Facf.cfactureid;
                                number = Facf.cfacturenumero;
                                // Same choice as the order case, using the delivery-note payment
                                // tag typeid 2 and the cbls table.
                                if (mydbinit.transfertreglementauto)
                                {
                                    // Moves payment headers tied to this delivery note onto the
                                    // new invoice under typeid 0.
                                    context.Database.ExecuteSqlRaw("update creglements set typeid=0,documentid={0} where typeid=2 and documentid={1}", Facf.cfactureid, Mydocumentid);
                                    // Retags headers with documentid 0 whose details reference the
                                    // delivery note. It must run before the detail rows are
                                    // rewritten on the next line.
                                    context.Database.ExecuteSqlRaw("update creglements set typeid=0 where typeid=2 and documentid=0 and creglementid in(select creglementid from creglementdets where typeid=2 and documentid={0})", Mydocumentid);
                                    // Points the delivery note's payment detail rows at the new
                                    // invoice.
                                    context.Database.ExecuteSqlRaw("update creglementdets set typeid=0,documentid={0} where typeid=2 and documentid={1}", Facf.cfactureid, Mydocumentid);
                                    // Marks the delivery note as transferred and clears its
                                    // acompte.
                                    context.Database.ExecuteSqlRaw("update cbls set transfere=true,acompte=0 where cblid={0}", Mydocumentid);

                                }
                                else
                                    context.Database.ExecuteSqlRaw("update cbls set transfere=true where cblid={0}", Mydocumentid);

                                // Commits the invoice, its lines and every delivery-note update as
                                // one unit.
                                context.Database.CommitTransaction();


                            }
                            catch (Exception ex)
                            {
                                // Rolls back all of this case's writes and shows the error text;
                                // the flow goes on after the switch.
                                context.Database.RollbackTransaction();
                                System.Windows.MessageBox.Show(ex.Message);
                            }


                        }
                        break;
                }
                // A tab is opened only when a case set newdocid. With an unknown Mytypeid, no case
                // runs and only CloseWindow happens.
                if (newdocid > 0)
                {

                    // This string is both the name given to the view model and the tab's key, so
                    // it is built from the database id, not the invoice number.
                    string docname = string.Format("Facture Vente {0}", newdocid);
                    // The view model gets only the new primary key. UnitOfWorkPolicy.None with a
                    // null factory leaves it to load the invoice by itself rather than share this
                    // context.
                    var vminit = new ViewModelInitInfo
                    {
                        UnitOfWorkPolicy = UnitOfWorkPolicy.None,
                        PrimaryKey = newdocid,
                        UnitOfWorkFactory = null,
                        IsSharedTreeRoot = false,
                    };

                    // Creates the view model for the saved invoice under the document name built
                    // above.
                    var vm = cfactureViewModel.Create(null, vminit, docname);
                    // Links the new view model back to this one as its parent.
                    vm.ParentViewModel = this;
                    // The saisiegridrow setting picks which invoice view is hosted. The visible
                    // title uses the invoice number, while docname stays the key.
                    if (mydbinit.saisiegridrow)
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cfacturewindowView(vm) { DataContext = vm }, String.Format("Facture Vente N° {0}", number), docname));
                    else
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cfactureView() { DataContext = vm }, String.Format("Facture Vente N° {0}", number), docname));
                }
                // Runs after a success, after a caught transaction failure, and when no case
                // matched. It does not run after the early returns for empty line lists.
                CloseWindow();
            }
            catch (Exception ex)
            {
                // Shows errors that escaped the per-case handlers, such as a null payment mode or
                // a failure opening the invoice view.
                DXMessageBox.Show(ex.Message);
            }
        }
    }


}
