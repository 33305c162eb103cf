/*
 * Finds the current client's most recent sale of a product, across delivery notes and invoices,
 * and reports its date and net unit price for the sale-detail view. It also reads a product's
 * stock quantity under three stock modes. showjournal runs one single-row query per document kind,
 * merges the results in memory, picks the newest and raises property-change notifications so bound
 * controls refresh. getstock chooses its query from the mydbinit flags: global mode first, then
 * size-colour mode, then a plain per-site lookup. Both methods read with AsNoTracking and share
 * the view model's context, client, site and sale-unit state.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.POCO;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;

namespace Galvalia.ViewModels
{
    public partial class detailventeViewModel : ViewModelBase
    {
        private void showjournal(long prodid)
        {
            try
            {
                // Nothing is computed until Showjournalinit is set, so earlier calls leave every
                // journal property unchanged.
                if (!Showjournalinit)
                {
                    return;
                }

                Mylastdate = "";
                Mylastventeht = 0;

                // A product id of zero means no product is selected, so the panel is hidden with
                // the last-sale values at their reset defaults.
                if (prodid == 0)
                {
                    Showjournal = false;
                    this.RaisePropertyChanged("Showjournal"); ;
                    return;
                }
            
                // Gets the latest delivery-note line for this product sold to this client,
                // skipping notes whose header is marked transfere. When Myuniteventeid is null the
                // unit condition is true for every row, so lines in any sale unit qualify. The
                // newest calendar day wins, and on the same day the higher line id wins.
                var lbllclient = mycontext.detcbls.AsNoTracking().Where(x => x.produitid == prodid && (Myuniteventeid != null ? x.uniteventeid == Myuniteventeid : true))
                                                .Join(mycontext.cbls.AsNoTracking().Where(x => x.clientid == Myclientid && x.transfere == false),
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
                                                      typeid = 2,
                                                      doclibelle = "BL",
                                                      doctype = "Vente"
                                                  }).OrderByDescending(x => x.date.Date).ThenByDescending(x => x.docid).FirstOrDefault();

                // Runs the same lookup over invoice lines, with no transfere filter on the header
                // and ordering by day only.
                var lbllclient2 = mycontext.detcfactures.AsNoTracking().Where(x => x.produitid == prodid && (Myuniteventeid != null ? x.uniteventeid == Myuniteventeid : true))
                                               .Join(mycontext.cfactures.AsNoTracking().Where(x => x.clientid == Myclientid),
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
                                                     doctype = "Vente"
                                                 }).OrderByDescending(x => x.date.Date).FirstOrDefault();

                // Each query yields at most one row, so this list holds zero, one or two
                // candidates.
                var alpha = new List<journalproduit>();

                if (lbllclient != null)
                {
                    alpha.Add(lbllclient);
                }

                if (lbllclient2 != null)
                {
                    alpha.Add(lbllclient2);
                }

                // Picks the newer candidate by calendar day, with docid breaking a tie. For
                // example, a delivery line dated 5 March with docid 40 beats an invoice line of
                // the same day with docid 12.
                var lastdate = alpha.OrderByDescending(x => x.date.Date).ThenByDescending(x => x.docid).FirstOrDefault();

                if (lastdate != null)
                {
                    Mylastdate = lastdate.date.ToString("dd/MM/yyyy");
                    // The net unit price is the line's net total divided by its quantity, so a net
                    // total of 150 over 6 units gives 25.
                    Mylastventeht = lastdate.totalhtnet /lastdate.qte;

                    this.RaisePropertyChanged("Mylastdate");
                    this.RaisePropertyChanged("Mylastventeht");
                }

                // The panel is shown even when neither query found a sale, leaving the date empty
                // and the price 0.
                Showjournal = true;
                this.RaisePropertyChanged("Showjournal");
            }
            catch (Exception)
            {

            }
          
        }

        /// <summary>
        /// Returns the stock quantity, or 0 when prodid is null, when no matching row exists or
        /// when the query throws.
        /// </summary>
        private decimal getstock(long? prodid, long? prod2id = null)
        {
            decimal mystock;
            try
            {

                if (prodid == null)
                {
                    mystock = 0;
                    return mystock;
                }


                // Global mode sums stock over every site and every variant: the product's own
                // rows count all its variants. prod2id and the current site are ignored here.
                if (mydbinit.showstockglobal == true)
                {
                    mystock = mycontext.stocks.AsNoTracking().Where(x => x.produitid == prodid && x.produit2id == null).Sum(x => x.qtestock);
                    return mystock;

                }

                // Logic For Produit avec couleur taille;
                if (mydbinit.Istaillecouleur)
                {
                    // Size-colour mode needs an exact row for the product, the variant given by
                    // prod2id and the current site; a missing row counts as 0.
                    var stockexist = mycontext.stocks.AsNoTracking().Where(x => x.produitid == prodid && x.produit2id == prod2id && x.siteid == Mysiteid).FirstOrDefault();

                    if (stockexist != null)
                    {
                        mystock = stockexist.qtestock;
                        return mystock;
                    }
                    else
                    {
                        mystock = 0;
                        return mystock;
                    }
                }

                // in the case of produit orphelin , 
                var stockexistorph = mycontext.stocks.AsNoTracking().Where(x => x.produitid == prodid && x.siteid == Mysiteid).FirstOrDefault();

                // Without variant handling, the first row found for the product at the current
                // site is used, whatever its produit2id.
                if (stockexistorph != null)
                {
                    mystock = stockexistorph.qtestock;
                    return mystock;
                }

                mystock = 0; return mystock;
                
            }
            catch (Exception)
            {
                // Any query failure is reported as zero stock, so callers cannot tell an error
                // from an empty stock.
                mystock = 0; return mystock;
                
            }

        }

    }
}
