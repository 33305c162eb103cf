/*
 * Collects the sales history of a single product from delivery notes and invoices and publishes it
 * as one list for the window's binding. The date and time filters in the window fields are
 * normalized first. Each document kind is then queried twice: first the headers in the period,
 * then the product's detail lines. The lines are joined in memory with the product rows and the
 * headers into journalproduit rows. Both kinds are merged, sorted newest day first, placed in
 * detjournalproduit2s and announced through RaisePropertyChanged so the bound view refreshes.
 */
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Documents;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour historiqueproduitView.xaml
    /// </summary>
    public partial class historiqueproduitView : Window, INotifyPropertyChanged
    {


        /// <summary>
        /// Reads Myproduitid, datedebut, datefin, heuredebut and heurefin, and replaces
        /// detjournalproduit2s; delivery note rows get typeid 2 and invoice rows get typeid 3.
        /// </summary>
        void affichevente2()
        {
            try
            {


                // Without a positive product id nothing is loaded and the previous list stays as
                // it is, because the clear below is not reached.
                if (Myproduitid <= 0 )
                    return;

                // Empties the current list before the queries run, so if an exception follows, the
                // view is left showing no rows.
                if(_detjournalproduit2s != null)
                    _detjournalproduit2s.Clear();
                var joint = new List<journalproduit>();


                // Only the calendar day of datedebut and datefin is kept, and only the time of day
                // of heuredebut and heurefin. The two ranges are tested separately: with days 1 to
                // 3 and hours 08:00 to 12:00, a document at 14:00 on day 2 is excluded even though
                // it falls between the start and end moments.
                DateTime? datedepart;
                datedepart = datedebut;
                if (datedebut != null) datedepart = datedebut.Value.Date;
                DateTime? mydatefin;
                mydatefin = datefin;
                if (datefin != null) mydatefin = datefin.Value.Date;
                TimeSpan? myheuredeb=null;
                if (heuredebut !=null) myheuredeb = heuredebut.Value.TimeOfDay;
                TimeSpan? myheurefin=null;
                if (heurefin !=null) myheurefin = heurefin.Value.TimeOfDay;

                // Both flags are fixed here, so the BL section and the invoice section both run on
                // every call.
                var doc = 1;
                var fadoc = true;
                // Despite its name, this is the product query; joining on it supplies the produit
                // entity and its familleid and sousfamilleid for each line.
                var bls = mycontext.produits.AsNoTracking();

                #region BL



                if (doc == 1)
                {
                    // Headers are restricted only by the period; the product filter applies to the
                    // detail lines, and the later join on cblid drops any line whose header is not
                    // in bl2s.
                    var bl2s = cbl.GetblInfo(mycontext.cbls.AsNoTracking().Where(x =>
                        (true) &&
                        (datedepart == null ? true : x.cbldate.Date >= datedepart) &&
                        (mydatefin == null ? true : x.cbldate.Date <= mydatefin) &&
                        (myheuredeb == null ? true : x.cbldate.TimeOfDay >= myheuredeb) &&
                        (myheurefin == null ? true : x.cbldate.TimeOfDay <= myheurefin)
                        ))
                        .ToList();
                    // Skips the detail query when no delivery note falls in the period.
                    if (bl2s.Any())
                    {
                        // Keeps only BL lines whose transferred quantity is below the line
                        // quantity, so fully transferred lines do not appear; as a result
                        // transfere below evaluates to false for every row kept.
                        var dets1 = mycontext.detcbls.AsNoTracking().Where(x => (true) && (x.qtetrans < x.qte) 
                        && x.produitid == Myproduitid
                        && (datedepart == null ? true : x.cbl.cbldate.Date >= datedepart) &&
                        (mydatefin == null ? true : x.cbl.cbldate.Date <= mydatefin) &&
                        (myheuredeb == null ? true : x.cbl.cbldate.TimeOfDay >= myheuredeb) &&
                        (myheurefin == null ? true : x.cbl.cbldate.TimeOfDay <= myheurefin)
                        ).ToList();
                        var miseajour = mycontext.detcbls.AsNoTracking().Where(x => x.cbl.clientid == Myclientid && x.produitid == Myproduitid);
                        
                        // dets1 is already a list, so this join runs in memory and enumerates the
                        // product query. ttcnet is the net unit price: for example, totalttcnet
                        // 120 over qte 4 gives 30. commercial becomes an empty string when the
                        // note has no employee. The result is deferred until AddRange enumerates
                        // it.
                        var detailbl = dets1.Join(bls,
                            l1 => l1.produitid,
                            l2 => l2.produitid,
                           (l1, l2) => new {l1,l2 })
                            .Join(bl2s,
                            a => a.l1.cblid,
                            l3 => l3.cblid,
                            (a, l3) => new journalproduit
                            {
                                produitid = a.l1.produitid,
                                produit=a.l2,
                                docnumero = l3.cblnumero, description = a.l1.description,
                                docid = l3.cblid, detid = a.l1.detcblid, clientid = l3.clientid, 
                                familleid=a.l2.familleid,
                                sousfamilleid=a.l2.sousfamilleid,
                                qte = a.l1.qte, qtetrans= a.l1.qtetrans,
                                transfere = a.l1.qte == a.l1.qtetrans,
                                ht = a.l1.ht, totalht = a.l1.totalht,
                                ttc = a.l1.ttc,
                                ttcnet = a.l1.totalttcnet/a.l1.qte,
                                remise = a.l1.remise,
                                totalhtnet = a.l1.totalhtnet,
                                totalttc = a.l1.totalttc,
                                tva = a.l1.vtva, 
                                siteid=a.l1.siteid,
                                date = l3.cbldate,
                                totalttcnet=a.l1.totalttcnet,
                                typeid=2,
                                doclibelle="BL",
                                doctype = "Vente",
                                tiers = l3.client.nom,
                                commercial=l3.employee == null ? "" : l3.employee.name,
                            });
                        joint.AddRange(detailbl);
                    }
                }

                #endregion

                #region facture


                if (fadoc)
                {
                    var fa2s = cfacture.GetfactureInfo(mycontext.cfactures.AsNoTracking().Where(x =>
                        (true) &&
                        (datedepart == null ? true : x.cfacturedate.Date >= datedepart) &&
                        (mydatefin == null ? true : x.cfacturedate.Date <= mydatefin) &&
                        (myheuredeb == null ? true : x.cfacturedate.TimeOfDay >= myheuredeb) &&
                        (myheurefin == null ? true : x.cfacturedate.TimeOfDay <= myheurefin)
                        ))
                        .ToList();
                    if (fa2s.Any())
                    {
                        // Invoice lines get no transfer filter and transfere is set to false;
                        // otherwise they are mapped the same way as BL lines, with typeid 3 and
                        // doclibelle Facture.
                        var detailfa = mycontext.detcfactures.AsNoTracking().Where(x => (true) && x.produitid == Myproduitid &&
                        (datedepart == null ? true : x.cfacture.cfacturedate.Date >= datedepart) &&
                        (mydatefin == null ? true : x.cfacture.cfacturedate.Date <= mydatefin) &&
                        (myheuredeb == null ? true : x.cfacture.cfacturedate.TimeOfDay >= myheuredeb) &&
                        (myheurefin == null ? true : x.cfacture.cfacturedate.TimeOfDay <= myheurefin)
                        ).ToList().Join(bls,
                            l1 => l1.produitid,
                            l2 => l2.produitid,
                           (l1, l2) => new { l1, l2 })
                            .Join(fa2s,
                            a => a.l1.cfactureid,
                            l3 => l3.cfactureid,
                            (a, l3) => new journalproduit
                            {
                                produitid = a.l1.produitid,
                                produit=a.l2,
                                docnumero = l3.cfacturenumero,
                                description = a.l1.description,
                                docid = l3.cfactureid,
                                detid = a.l1.detcfactureid,
                                clientid = l3.clientid,
                                familleid = a.l2.familleid,
                                sousfamilleid = a.l2.sousfamilleid,
                                qte = a.l1.qte,
                                qtetrans = a.l1.qtetrans,
                                transfere = false,
                                ht = a.l1.ht,
                                totalht = a.l1.totalht,
                                ttc = a.l1.ttc,
                                ttcnet = a.l1.totalttcnet/a.l1.qte,
                                remise = a.l1.remise,
                                totalhtnet = a.l1.totalhtnet,
                                totalttc = a.l1.totalttc,
                                tva = a.l1.vtva,
                                siteid = a.l1.siteid,
                                date = l3.cfacturedate,
                                totalttcnet = a.l1.totalttcnet,
                                typeid=3,
                                doclibelle="Facture",
                                doctype = "Vente",
                                tiers = l3.client.nom,
                                commercial = l3.employee == null ? "" : l3.employee.name,
                            });

                        joint.AddRange(detailfa);
                    }
                }

                #endregion

                // Sorting uses only the day, and OrderByDescending is stable, so within one day
                // the BL rows stay ahead of the invoice rows and keep their query order.
                detjournalproduit2s = new ObservableCollection<journalproduit>(joint.OrderByDescending(x => x.date.Date));
                RaisePropertyChanged("detjournalproduit2s");
            }
            catch (Exception ex)
            {
                // Any failure in the queries or the mapping is reported only through a message
                // box, and no new list is published in that case.
                MessageBox.Show(ex.Message);
            }

        }
    }

}
