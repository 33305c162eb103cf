/*
 * Builds a print-ready sales invoice from its id. It loads the client, takes the invoice's detail
 * lines from GetProduitInfo3, and, in one grouping mode, also returns the delivery notes those
 * lines came from. When is_grobed_by_art is true, it merges lines sharing product, unit price and
 * discount into summed lines numbered from 1. It then reloads the invoice header through
 * cfacture.GetfactureInfo and attaches the lines. Any exception makes both the result and myblfact
 * null.
 */
using System;
using System.Data;
using System.Linq;
using Galvalia.Model;
using Galvalia;

using Microsoft.EntityFrameworkCore;
using System.Collections.ObjectModel;

namespace Galvalia
{
    public static partial class mycalcul
    {
        public static cfacture GetfactureInfoToPrint(cfacture obj,bool is_grobed_by_art,out ObservableCollection<cbl> myblfact)
        {
            try
            {
                // The client is set on the passed obj, while the method returns a separately
                // loaded invoice.
                obj.client =client.GetclientInfo(mycontext.clients.AsNoTracking().Where(x => x.clientid == obj.clientid), false).FirstOrDefault();                
                ObservableCollection<detcfacture> myObs = new ObservableCollection<detcfacture>();
                ObservableCollection<detcfacture> mylist = new ObservableCollection<detcfacture>(GetProduitInfo3(mycontext.detcfactures.AsNoTracking(), mycontext.detcbls.AsNoTracking()).Where(x => x.cfactureid == obj.cfactureid));
               

                // The out parameter must be assigned on every path; it stays null unless
                // modegroupecfacture is 0 and lines carry a delivery note.
                myblfact = null;
                if (mydbinit.modegroupecfacture == 0)
                {
                    // Only the first line's detcbl is tested; the id list below then takes every
                    // line that has one.
                    if (mylist.Select(x => x.detcbl).FirstOrDefault() != null)
                    {
                        var cblids = mylist.Where(x => x.detcbl != null).Select(x => x.detcbl.cblid).Distinct();
                        // Notes are ordered by number, so the printed note list follows cblnumero
                        // order.
                        var lsts = mycontext.cbls.AsNoTracking().Where(x => cblids.Contains(x.cblid)).OrderBy(x => x.cblnumero);
                        ObservableCollection<cbl> myobbl = new ObservableCollection<cbl>(lsts);
                        myblfact = myobbl;
                    }
                }



                int modgr = mydbinit.modegroupebl;
                // Without grouping, the lines keep their stored ids and values.
                if (!is_grobed_by_art)
                    myObs = mylist;
                else
                {
                    var lesproduits = produit.GetProduitInfo(mycontext.produits, false);
                    
                    if (mydbinit.modegroupebl == 2)
                    {
                        // In mode 2 the key leaves out description, so lines differing only in
                        // description merge. For example, quantities 2 and 3 of one product at ht
                        // 10 and remise 0 give one line with qte 5, with totalht and the tax
                        // amounts summed.
                        var temp = mylist.GroupBy(v => new { v.produitid, v.ht, v.remise }).Select(x => new { item = x.Key, qte = x.Sum(j => j.qte), totalht = x.Sum(j => j.totalht), totalhtnet = x.Sum(j => j.totalhtnet), vtva=x.Sum(j => j.vtva), vtaxe1 = x.Sum(j => j.vtaxe1), vtaxe2 = x.Sum(j => j.vtaxe2), vtaxe3 = x.Sum(j => j.vtaxe3), vtaxe4 = x.Sum(j => j.vtaxe4),totalttc=x.Sum(j=>j.totalttc),totalttcnet=x.Sum(j=>j.totalttcnet) }).ToList();
                        myObs.Clear();
                        // k gives new sequential ids from 1, not database ids.
                        int k = 1;
                        foreach (var item in temp)
                        {
                            // Per-unit values such as ttc, tax rates, site and date come from the
                            // first line of the product with the same unit price and discount.
                            var a1 = mylist.Where(x => x.produitid == item.item.produitid && x.ht == item.item.ht && x.remise == item.item.remise).FirstOrDefault();
                            // Grouped lines get remise2 0, and no description or note numbers are
                            // set on them.
                            myObs.Add(new detcfacture { detcfactureid = k, produitid = item.item.produitid, produit = lesproduits.Where(v => v.produitid == item.item.produitid).FirstOrDefault(), cfactureid = obj.cfactureid, ht = item.item.ht, qte = item.qte, totalht = item.totalht,totalhtnet=item.totalhtnet, ttc = a1.ttc, remise = item.item.remise,remise2=0, totalttc = item.totalttc , totalttcnet=item.totalttcnet,taxe1=a1.taxe1,taxe2=a1.taxe2,taxe3=a1.taxe3, taxe4=a1.taxe4, tva = a1.tva,vtaxe1=item.vtaxe1,vtaxe2=item.vtaxe2,vtaxe3=item.vtaxe3,vtaxe4=item.vtaxe4,vtva=item.vtva, siteid = a1.siteid, site = a1.site, date = a1.date });
                            k++;
                        }
                    }
                    else
                    {
                        // Here description is part of the key, so differently described lines of
                        // one product stay separate.
                        var temp = mylist.GroupBy(v => new { v.produitid, v.ht, v.remise, v.description }).Select(x => new { item = x.Key, qte = x.Sum(j => j.qte), totalht = x.Sum(j => j.totalht),totalhtnet=x.Sum(j=>j.totalhtnet),   vtva=x.Sum(j => j.vtva), vtaxe1 = x.Sum(j => j.vtaxe1), vtaxe2 = x.Sum(j => j.vtaxe2), vtaxe3 = x.Sum(j => j.vtaxe3), vtaxe4 = x.Sum(j => j.vtaxe4), totalttc =x.Sum(j => j.totalttc) ,totalttcnet=x.Sum(j=>j.totalttcnet),description = x.Key.description}).ToList();
                        myObs.Clear();
                        int k = 1; foreach (var item in temp)
                        {
                            var a1 = mylist.Where(x => x.produitid == item.item.produitid && x.ht == item.item.ht && x.remise == item.item.remise && x.description == item.item.description).FirstOrDefault();
                            // Collects the note numbers of all lines in the group, one per
                            // CRLF-separated line, skipping empty ones; a note shared by two
                            // grouped lines appears twice.
                            string blnumeros = "";
                            foreach (var det in mylist.Where(x => x.produitid == item.item.produitid && x.ht == item.item.ht && x.remise == item.item.remise && x.description == item.item.description).ToList())
                            {
                                if (!string.IsNullOrEmpty(det.cblnumero))
                                {
                                    if (!string.IsNullOrEmpty(blnumeros))
                                        blnumeros += "\r\n";
                                    blnumeros += det.cblnumero;
                                }
                            }
                            // ttcnet is a per-unit value from the first matching line, for example
                            // totalttcnet 120 over qte 4 gives 30.
                            myObs.Add(new detcfacture { detcfactureid = k, produitid = item.item.produitid, produit = lesproduits.Where(v => v.produitid == item.item.produitid).FirstOrDefault(), cfactureid = obj.cfactureid, ht = item.item.ht, qte = item.qte, totalht = item.totalht, totalhtnet = item.totalhtnet, ttc =a1.ttc, remise =item.item.remise,remise2=0, totalttc = item.totalttc ,totalttcnet=item.totalttcnet , taxe1=a1.taxe1,taxe2=a1.taxe2,taxe3=a1.taxe3,taxe4=a1.taxe4, tva = a1.tva, vtaxe1 = item.vtaxe1, vtaxe2 = item.vtaxe2, vtaxe3 = item.vtaxe3, vtaxe4 = item.vtaxe4, vtva = item.vtva, siteid = a1.siteid, site = a1.site, date = a1.date, description = modgr == 2 ? "" : item.description,ttcnet=a1.totalttcnet/a1.qte, cblnumero = blnumeros });
                            k++;
                        }
                    }
                }
                // If no invoice has this id, facture is null, the next line throws, and the catch
                // returns null.
                var facture = cfacture.GetfactureInfo(mycontext.cfactures.Where(x => x.cfactureid == obj.cfactureid)).FirstOrDefault();
                facture.detcfactures = myObs;
                return facture;
            }
            catch (Exception)
            {
                // Resets the out list so a failure never hands back a partly built notes
                // collection.
                myblfact = null;
                return null;
            }
        }
    }
}
