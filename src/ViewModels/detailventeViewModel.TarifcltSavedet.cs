/*
 * Saves the sales-document line being edited and, when the line is new, records a client price for
 * its product taken from the client's latest sale of it. ExecuteSavedet picks the document's key
 * column from Mytypeid and uses the runtime type of Selecteddet to create or look up the line
 * entity. It copies the form values onto whichever columns that type has, then saves in a fresh
 * context. After an add it calls updatetarifclt, which writes a tariff only when none exists yet
 * for the client, product and sale unit. SavedetCanExecute enables the command only with a
 * selected product and a positive quantity.
 */
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm;
using FastReport.Export;
using FastReport;
using FastReport.Utils;
using Galvalia.Model;
using Galvalia.Services;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using MimeKit;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Documents.Serialization;
using System.Windows.Forms;
using System.Windows.Interactivity;

namespace Galvalia.ViewModels
{
   public partial class detailventeViewModel: ViewModelBase
    {
        /// <summary>
        /// Builds the client tariff from the newest delivery-note or invoice line of the same
        /// client, product and unit. It does nothing when a tariff already exists, and any
        /// exception is swallowed, so the save that called it is never interrupted.
        /// </summary>
        private void updatetarifclt(long? myprodid, long mycltid, int? myuniteid)
        {
            try
            {
                // Both unit settings must be on, because the tariff is keyed by sale unit.
                if (!mydbinit.usetarifunitevente)
                {
                    return;
                }
                if (myprodid == null || mycltid <= 0 || mydbinit.useunitevente == false || myuniteid == null)
                {
                    return;
                }
                // The lookup is read-only through AsNoTracking; only its presence matters here.
                var mytarifclt = mycontext.tarifclientdets.AsNoTracking().Where(x => x.clientid == mycltid &&
                x.produitid == myprodid && x.uniteventeid == myuniteid).FirstOrDefault();
                if (mytarifclt == null)
                {
                    // Newest line from this client's delivery notes that are marked for delivery,
                    // not transferred and not yet delivered. Ordering uses only the date part, so
                    // two notes from the same day have no defined order.
                    var mybllist = mycontext.detcbls.AsNoTracking().Where(x => x.produitid == myprodid && x.uniteventeid == myuniteid)
                    .Join(
                    mycontext.cbls.AsNoTracking()
                    .Where(x => x.clientid == mycltid && x.transfere == false &&
                 x.livraison == true && x.livree != true),
                    l1 => l1.cblid,
                    l3 => l3.cblid,
                    (l1, l3) => new journalproduit
                    {
                        docid = l1.detcblid,
                        qte = l1.qte,
                        qtetrans = l1.qtetrans,
                        transfere = l1.qte == l1.qtetrans,
                        totalht = l1.totalht,
                        ht = l1.ht,
                        ttc = l1.ttc,
                        remise = l1.remise,
                        totalhtnet = l1.totalhtnet,
                        totalttc = l1.totalttcnet,
                        tva = l1.vtva,
                        date = l3.cbldate,
                        totalttcnet = l1.totalttcnet,
                        typeid = mydbinit.djournalprodvente,
                        doclibelle = "BL",
                        doctype = "Venté"
                    }).OrderByDescending(x => x.date.Date).FirstOrDefault();
                    // Newest line from any invoice of the client, with no status filter, unlike
                    // the delivery-note query above.
                    var mydeliver = mycontext.detcfactures.AsNoTracking().Where(x => x.produitid == myprodid && x.uniteventeid == myuniteid)
   .Join(
   mycontext.cfactures.AsNoTracking()
    .Where(x => x.clientid == mycltid),
   l1 => l1.cfactureid,
   l3 => l3.cfactureid,
   (l1, l3) => new journalproduit
   {
       docid = l1.detcfactureid,
       qte = l1.qte,
       qtetrans = l1.qtetrans,
       transfere = l1.qte == l1.qtetrans,
       totalht = l1.totalht,
       ht = l1.ht,
       ttc = l1.ttc,
       remise = l1.remise,
       totalhtnet = l1.totalhtnet,
       totalttc = l1.totalttcnet,
       tva = l1.vtva,
       date = l3.cfacturedate,
       totalttcnet = l1.totalttcnet,
       typeid = 3,
       doclibelle = "FACTURE",
       doctype = "Venté"
   }).OrderByDescending(x => x.date.Date).FirstOrDefault();
                    // Either query may find nothing, so only the results that were found go into
                    // the comparison.
                    var mylist = new List<journalproduit>();
                    if (mybllist != null)
                    {
                        mylist.Add(mybllist);
                    }
                    if (mydeliver != null)
                    {
                        mylist.Add(mydeliver);
                    }
                    // The newest of the two wins, and on the same day the higher line id wins;
                    // with no sale found, no tariff is written.
                    var myjournauxprod = mylist.OrderByDescending(x => x.date.Date).ThenByDescending(x => x.docid).FirstOrDefault();
                    if (myjournauxprod != null)
                    {
                        var myhtclt = myjournauxprod.ht;
                        var myremiseclt = myjournauxprod.remise;
                        var myttcclt = myjournauxprod.ttc;
                        // The net TTC per unit is the line's net total divided by its quantity,
                        // for example 118 / 4 = 29.5.
                        var myttcclnet = myjournauxprod.totalttcnet / myjournauxprod.qte;
                        // A new context holds only the added tariff, so SaveChanges does not also
                        // write pending changes of the shared mycontext.
                        using (departmentContext mycontext = new departmentContext())
                        {
                            mycontext.tarifclientdets.Add(new tarifclientdet
                            {
                                clientid = mycltid,
                                produitid = myprodid.Value,
                                ht = myhtclt,
                                ttc = myttcclt,
                                remise = myremiseclt,
                                ttcnet = myttcclnet,
                                uniteventeid = Myuniteventeid
                            });
                            mycontext.SaveChanges();
                        }
                    }

                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Reloads the parent document when the multi-edit window closes; a failed refresh is
        /// ignored.
        /// </summary>
        private void Editmultiple_Closed(object sender, EventArgs e)
        {
            try
            {
                Refreshparent();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Saves the line being edited into the detail table of the document type (Mytypeid, as
        /// MyCurrentItem and remplir_griddet number them): a new line (ISADD) is added to the
        /// document Mydocumentid after its last line, an existing one is read back by its key and
        /// updated. The fields are the ones the form shows, the inverse of what is read when a line
        /// is selected. The lines and the parent document are then refreshed and a new line
        /// starts.
        /// </summary>
        private void ExecuteSavedet(object o)
        {
            try
            {
                // Without a line and a product, nothing is saved and no message is shown.
                if (Selecteddet == null || SelectedProduct == null)
                    return;
                // As Deletedetail: once a payment is assigned to the document, no line is saved.
                if (Nochange)
                {
                    DXMessageBox.Show("Operation Réfusé,Reglement affecté ! ");
                    return;
                }
                // Names the column that links a line to its document for each type; an unknown
                // type saves nothing.
                string docfield;
                switch (Mytypeid)
                {
                    case 0: docfield = "cdevisid"; break;
                    case 1: docfield = "ccommandeid"; break;
                    case 2: docfield = "cblid"; break;
                    case 20: docfield = "cbltid"; break;
                    case 3: docfield = "cfactureid"; break;
                    case 4: docfield = "cticketid"; break;
                    case 5: docfield = "cbrid"; break;
                    case 6: docfield = "cavoirid"; break;
                    default: return;
                }
                // Sets a column by name when the line type has it; nullable columns take the
                // plain value, and a column the type lacks is skipped.
                void setdet(object row, string name, object value)
                {
                    // Reflection lets one routine fill the line classes of all document types, for
                    // example "cblid" for delivery-note lines.
                    var prop = row.GetType().GetProperty(name);
                    if (prop == null || !prop.CanWrite) return;
                    var target = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
                    // ChangeType converts to the column's underlying type, so an int such as ordre
                    // fits a long or nullable column; null is stored as null.
                    prop.SetValue(row, value == null ? null : Convert.ChangeType(value, target), null);
                }
                // The entity type is the runtime type of the selected line, so add and update
                // target the table of the current document.
                Type dettype = ((object)Selecteddet).GetType();
                using (var context = new departmentContext())
                {
                    object row;
                    if (ISADD)
                    {
                        row = Activator.CreateInstance(dettype);
                        setdet(row, docfield, Mydocumentid);
                        setdet(row, "siteid", Mysiteid);
                        setdet(row, "date", Mydate);
                        // The new line goes after the last one of the document.
                        int ordre = Listedets == null || Listedets.Count == 0 ? 1 : (int)Listedets.Max(x => getmyvalue(x, "ordre")) + 1;
                        setdet(row, "ordre", ordre);
                        context.Add(row);
                    }
                    else
                    {
                        // The key is read from a property named after the type plus "id", so a
                        // detcbl line uses detcblid. A line no longer in the database makes the
                        // save stop silently.
                        row = context.Find(dettype, dettype.GetProperty(dettype.Name + "id").GetValue((object)Selecteddet));
                        if (row == null)
                            return;
                    }
                    // These fields are written both for a new line and for an updated one.
                    setdet(row, "produitid", SelectedProduct.produitid);
                    setdet(row, "taxefamilleid", SelectedProduct.taxefamilleid);
                    setdet(row, "qte", Myqte);
                    setdet(row, "ht", Myht);
                    setdet(row, "ttc", Myttc);
                    setdet(row, "totalht", Mybrutht);
                    setdet(row, "totalhtnet", Mynetht);
                    // The gross TTC total is derived here as unit TTC times quantity, for example
                    // 12.5 × 4 = 50.
                    setdet(row, "totalttc", Myttc * Myqte);
                    setdet(row, "totalttcnet", Mynetttc);
                    setdet(row, "remise", Myremise);
                    setdet(row, "tva", Mytauxtva);
                    setdet(row, "vtva", Myvtva);
                    setdet(row, "taxe1", Mytauxdc);
                    setdet(row, "vtaxe1", Myvdc);
                    setdet(row, "taxe2", Mytauxfodec);
                    setdet(row, "vtaxe2", Myvfodec);
                    setdet(row, "htachat", Myhtachat);
                    setdet(row, "ttcachat", Myttcachat);
                    setdet(row, "description", Mydescription);
                    // When the technical description is hidden, an updated line keeps its stored
                    // value.
                    if (Showdesctechnique)
                        setdet(row, "descriptiontechnique", Mydescriptiontechnique);
                    setdet(row, "dlc", dlc);
                    setdet(row, "dateproduction", dateproduction);
                    setdet(row, "lot", Mylot);
                    // Width and length are saved only for delivery notes, invoices and tickets.
                    if (Showdimention && (Mytypeid == 2 || Mytypeid == 3 || Mytypeid == 4))
                    {
                        setdet(row, "largeur", Mylargeur);
                        setdet(row, "longueur", Mylongueur);
                    }
                    // Sale-unit fields are saved only on orders.
                    if (Mytypeid == 1 && mydbinit.useunitevente)
                    {
                        setdet(row, "uniteventeid", Myuniteventeid);
                        setdet(row, "nbrunite", Mynbrunite);
                        setdet(row, "qtebyunite", Myqtebyunite);
                    }
                    // Weights are saved only on quotes and invoices.
                    if (ShowPoid && (Mytypeid == 0 || Mytypeid == 3))
                    {
                        setdet(row, "poidbrut", Mypoidbrut);
                        setdet(row, "poidnet", Mypoidnet);
                    }
                    context.SaveChanges();
                }
                // Only a new line can seed a client tariff; edits never change prices already
                // recorded.
                if (ISADD)
                    updatetarifclt(SelectedProduct.produitid, Myclientid, Myuniteventeid);
                // As after a delete, the stock shown in the product list follows the saved line.
                if (Showstock == true && Myproduitid > 0 && LookUpproduits.Where(x => x.produitid == Myproduitid).FirstOrDefault() != null)
                    LookUpproduits.Where(x => x.produitid == Myproduitid).FirstOrDefault().qtestock = getstock(Myproduitid);
                Refreshparent();
                MyCurrentItem = null;
            }
            catch (Exception ex)
            {
                // The inner exception is preferred because it usually carries the database's own
                // message.
                DXMessageBox.Show((ex.InnerException ?? ex).Message);
            }
        }

        /// <summary>
        /// A quantity of zero or less, or no product, keeps the save command disabled.
        /// </summary>
        bool SavedetCanExecute(object o)
        {
            if (SelectedProduct == null || Myqte <= 0)
            {
                return false;
            }
                return true;
        }
    }
}
