using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm;
using FastReport.Data;
using FastReport.Export;
using FastReport.Export.PdfSimple;
using FastReport.Tuning;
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
        private void updatetarifclt(long? myprodid, long mycltid, int? myuniteid)
        {
            // Any failure while reading or saving is swallowed, so the detail screen keeps working
            // without a copied price.
            try
            {
                // Copying prices per sales unit only happens when that setting is on.
                if (!mydbinit.usetarifunitevente)
                {
                    return;
                }
                // Copying needs a product, a positive client id, a unit and sales units in use;
                // any missing piece ends the call without change.
                if (myprodid == null || mycltid <= 0 || mydbinit.useunitevente == false || myuniteid == null)
                {
                    return;
                }
                // An existing price for this client, product and unit always takes precedence, so
                // nothing is copied or overwritten when one is found.
                var mytarifclt = mycontext.tarifclientdets.AsNoTracking().Where(x => x.clientid == mycltid &&
                x.produitid == myprodid && x.uniteventeid == myuniteid).FirstOrDefault();
                if (mytarifclt == null)
                {
                    // Only delivery notes for this client that are deliveries, not transferred and
                    // not yet marked delivered are searched, newest day first.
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
                    // Invoices for this client are searched without any status filter, newest day
                    // first.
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
                    // Either lookup can find nothing; an empty list leaves the client's prices
                    // unchanged.
                    var mylist = new List<journalproduit>();
                    if (mybllist != null)
                    {
                        mylist.Add(mybllist);
                    }
                    if (mydeliver != null)
                    {
                        mylist.Add(mydeliver);
                    }
                    // When both sources have a line, the more recent day wins; on the same day the
                    // higher line id decides, and ids from delivery notes and invoices are
                    // compared as they stand.
                    var myjournauxprod = mylist.OrderByDescending(x => x.date.Date).ThenByDescending(x => x.docid).FirstOrDefault();
                    if (myjournauxprod != null)
                    {
                        var myhtclt = myjournauxprod.ht;
                        var myremiseclt = myjournauxprod.remise;
                        var myttcclt = myjournauxprod.ttc;
                        // Unit net price is the line's net total divided by its quantity, e.g. a
                        // net total of 150 over a quantity of 3 gives 50; a zero quantity gives no
                        // usable price.
                        var myttcclnet = myjournauxprod.totalhtnet / myjournauxprod.qte;
                        // A fresh context scoped to the insert is used, so the saved price goes
                        // through a context separate from the screen's shared one.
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

        private void Wwpp_Closed(object sender, EventArgs e)
        {
            try
            {
                // Errors while refreshing the parent screen are ignored so closing this window
                // never fails.
                Refreshparent();
            }
            catch (Exception)
            {
            }
        }

        bool SavedetCanExecute(object o)
        {
            // Saving stays disabled until a product is chosen and the quantity is above zero; zero
            // and negative quantities are both refused.
            if (SelectedProduct == null || Myqte <= 0)
            {
                return false;
            }
                return true;
        }
    }
}
