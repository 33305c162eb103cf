/*
 * Loads the detail lines of the chosen dispatchings into Listedet3s, then selects every row in
 * gridControl3. The view rows are filtered by dispatching id and reduced in memory to the newest
 * line for each sending site, receiving site and product pair. When Modeid is 1, each kept line
 * also gets three figures, all matched on produit2id: summed virtual stock at site 101, summed
 * stock at its receiving site, and that site's sales for the previous calendar day. Lines are
 * ordered by receiving site, then reference.
 */
using DevExpress.Data;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Grid;
using DsxGridCtrl;
using FastReport;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Syncfusion.Windows.Tools.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Border = System.Windows.Controls.Border;
using Control = System.Windows.Controls.Control;
using Grid = System.Windows.Controls.Grid;

namespace Galvalia.Views

{
    public partial class dispatchingView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// lsdata holds dispatching ids; a null or empty list gives an empty detail collection
        /// without querying.
        /// </summary>
        private void remplirdet(List<long> lsdata)
        {
            try
            {
                 if (lsdata?.Any() == true)
                {
                    // Only the id filter runs in the database; the grouping runs in memory after
                    // ToList. Within each site, receiving site, produitid and produit2id key, the
                    // row with the latest datecreation is kept. For example, two lines for the
                    // same product and sites created a day apart collapse to the later one.
                    List<Model.detdispatchingsview> ls2data2 = mycontext.detdispatchingsviews
                        .AsNoTracking()
                        .Where(x => lsdata.Contains(x.dispatchingid))
                        .ToList()
                        .GroupBy(x => new { x.siteid, x.siterecepteurid, x.produitid, x.produit2id }) // Groupement basé sur des critères de votre choix
                        .Select(group => group.OrderByDescending(x => x.datecreation).First()) // Sélection du plus récent dans chaque groupe
                        .ToList();

                    // Only mode 1 runs the extra stock and sales queries; other modes show the
                    // deduplicated lines without computing quantities here.
                    if (Modeid == 1)
                    {

                        // Lines with a null produit2id are left out of this id list, so they match
                        // no stock or sales row and end up with zero for all three quantities.
                        List<long> dettprod2id = ls2data2
                           .Where(x => x.produit2id != null)
                           .Select(x => (long)x.produit2id).Distinct().ToList();

                        // This query and Lstock below are not executed here. They stay deferred
                        // and run when gg is enumerated at the ObservableCollection construction.
                        var LstockDP = mycontext.stock2s.AsNoTracking()
                            .Where(x => x.siteid == 101 && dettprod2id.Contains(x.produit2id))
                            .GroupBy(x => x.produit2id)
                            .Select(g => new { produit2id = g.Key, qtedp = g.Sum(s => s.stockvirtuel) }); // Calcul en lecture seule


                        //Calculer la somme en lecture seule avant de charger en mémoire
                        var Lstock = mycontext.stock2s.AsNoTracking()
                            .Where(x => dettprod2id.Contains(x.produit2id)) // dettprod2id est une collection d'ID
                            .GroupBy(x => new { x.siteid, x.produit2id })
                            .Select(g => new
                            {
                                g.Key.siteid,
                                g.Key.produit2id,
                                qtestock = g.Sum(s => s.stockvirtuel)
                            }); // Calcul en lecture seule



                    // Midnight at the start of the previous local day. The filter compares
                    // calendar days, so a sale at any hour of that day counts.
                    DateTime dateHier = DateTime.Now.AddDays(-1).Date;
                        // Unlike the two stock queries, the sales totals are materialized
                        // immediately with ToList.
                        var Lventes = mycontext.statdetcticketviews.AsNoTracking()
                            .Where(x => x.datedocument.Date == dateHier.Date && dettprod2id.Contains(x.produit2id))
                            .GroupBy(x => new { x.siteid, x.produit2id })
                            .Select(g => new
                            {
                                siteid = g.Key.siteid,
                                produit2id = g.Key.produit2id,
                                qtevente = g.Sum(v => v.qte)
                            })
                            .ToList();

                        // Three left outer joins, each a GroupJoin followed by SelectMany with
                        // DefaultIfEmpty, wrap the previous result one level deeper; that is why
                        // the original line is reached as a.a.a.a.a.d. The first join matches on
                        // produit2id alone. The other two match on receiving site plus produit2id,
                        // with the stock and sales ids cast to long? to fit the line's nullable
                        // key. A missing match yields null, and the projection turns it into 0.
                        // For example, a receiving site with no stock gives qtestock 0 while the
                        // line keeps its site 101 figure.
                        var gg = ls2data2
                                .GroupJoin(LstockDP, d => d.produit2id, sdp => sdp.produit2id, (d, sdpj) => new { d, sdpj })
                                .SelectMany(a => a.sdpj.DefaultIfEmpty(), (a, sdp) => new { a, sdp })
                                .GroupJoin(Lstock, a => new { a1 = a.a.d.siterecepteurid, a2 = a.a.d.produit2id }, sdispo => new { a1 = sdispo.siteid, a2 = (long?)sdispo.produit2id }, (a, sdispoj) => new { a, sdispoj })
                                .SelectMany(a => a.sdispoj.DefaultIfEmpty(), (a, sdispo) => new { a, sdispo })
                                .GroupJoin(Lventes, a => new { a1 = a.a.a.a.d.siterecepteurid, a2 = a.a.a.a.d.produit2id }, v => new { a1 = v.siteid, a2 = (long?)v.produit2id }, (a, vj) => new { a, vj })
                                .SelectMany(a => a.vj.DefaultIfEmpty(),
                                    (a, v) => new Model.detdispatchingsview
                                    {
                                        detdispatchingid = a.a.a.a.a.d.detdispatchingid,
                                        dispatchingid = a.a.a.a.a.d.dispatchingid,
                                        dispatchingnumero = a.a.a.a.a.d.dispatchingnumero,
                                        siteid = a.a.a.a.a.d.siteid,
                                        site = a.a.a.a.a.d.site,
                                        siterecepteurid = a.a.a.a.a.d.siterecepteurid,
                                        siterecepteur = a.a.a.a.a.d.siterecepteur,
                                        produitid = a.a.a.a.a.d.produitid,
                                        produitlibelle = a.a.a.a.a.d.produitlibelle,
                                        barcode2 = a.a.a.a.a.d.barcode2,
                                        reference = a.a.a.a.a.d.reference,
                                        produitcode = a.a.a.a.a.d.produitcode,
                                        qte = a.a.a.a.a.d.qte,
                                        datecreation = a.a.a.a.a.d.datecreation,
                                        dispatchingdate = a.a.a.a.a.d.dispatchingdate,
                                        description = a.a.a.a.a.d.description,
                                        produit2id = a.a.a.a.a.d.produit2id,
                                        tailleid = a.a.a.a.a.d.tailleid,
                                        taillelibelle = a.a.a.a.a.d.taillelibelle,
                                        couleurid = a.a.a.a.a.d.couleurid,
                                        couleurlibelle = a.a.a.a.a.d.couleurlibelle,
                                        couleurcode = a.a.a.a.a.d.couleurcode,
                                        etatdispatchingid = a.a.a.a.a.d.etatdispatchingid,
                                        ordre = a.a.a.a.a.d.ordre,
                                        prodid = a.a.a.a.a.d.prodid,
                                        produitordree = a.a.a.a.a.d.produitordree,
                                        etatdispatchinglibelle = a.a.a.a.a.d.etatdispatchinglibelle,
                                        qtedp = a.a.a.a.sdp == null ? 0 : a.a.a.a.sdp.qtedp,
                                        qtestock = a.a.sdispo == null ? 0 : a.a.sdispo.qtestock,
                                        qtevente = v == null ? 0 : v.qtevente,
                                    });




                        // Enumerating gg here is what runs the deferred stock queries against the
                        // database.
                        Listedet3s = new ObservableCollection<Model.detdispatchingsview>(gg
                        .OrderBy(x => x.siterecepteurid)
                        .ThenBy(x => x.reference));

                    }
                    else
                    {
                        Listedet3s = new ObservableCollection<Model.detdispatchingsview>(ls2data2
                      .OrderBy(x => x.siterecepteurid)
                      .ThenBy(x => x.reference));
                    }
                }
                else
                {
                    // An empty collection replaces the previous details, so nothing from an
                    // earlier selection remains.
                    Listedet3s = new ObservableCollection<Model.detdispatchingsview>();
                }
                // Reached on all three paths, including the empty one.
                gridControl3.SelectAll();


            }
            catch (Exception)
            {
                // An exception thrown before an assignment leaves the previous Listedet3s in
                // place. One thrown by SelectAll only skips the selection.
                return;
            };

        }

       
    }
}
