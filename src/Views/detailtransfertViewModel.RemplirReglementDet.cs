/*
 * Fills a transfer detail grid with the follow-on lines created from one source document, which is
 * picked by Mytypeid and Mydocumentid. The method first collects the ids of the source document's
 * lines. It then loads the next document type's lines that point at those ids. For quote and order
 * sources, it also adds the invoice lines that point at the same ids, copied into the list's
 * element type. The result replaces _Listedets, a Listedets change notice refreshes the bound
 * grid, and any exception is shown in a message box.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.POCO;
using Dapper;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System.Dynamic;

namespace Galvalia.Views
{
    public partial class detailtransfertViewModel : ViewModelBase
    {
        /// <summary>
        /// Mytypeid 0 reads from a quote, 1 from an order and 2 from a delivery. For any other
        /// value the list is only cleared before the change notice.
        /// </summary>
        private void remplir_gridreglementdet()
        {
            try
            {
                // A new context is made on each call, so entities tracked by an earlier fill are
                // not reused here.
                mycontext = new departmentContext();
                if (_Listedets != null)
                {
                    _Listedets.Clear();
                }
                // Holds the source document's line ids. The later Where clauses match child lines
                // against this list through Contains.
                List<long> distid = new List<long>();
                if (Mytypeid == 0)
                {
                    // Quote source: gathers the quote's line ids, which order lines and invoice
                    // lines reference through detcdevisid.
                    distid = (from x in mycontext.detcdeviss
                              where x.cdevisid == Mydocumentid
                              select x.detcdevisid).ToList();
                    // Lines with a null detcdevisid are filtered out before Convert.ToInt64
                    // unwraps the nullable id. The order lines come first, sorted by ordre from
                    // highest to lowest.
                    _Listedets = new List<Object>(detcc.GetProduitInfo(mycontext.detccs.Where(x => x.detcdevisid != null && distid.Contains(Convert.ToInt64(x.detcdevisid))).OrderByDescending(x => x.ordre)));
                    // Invoice lines billed straight from the quote lines. This query has no
                    // ordering, so these rows follow the order lines in whatever order the
                    // database returns them.
                    List<dynamic> dets = new List<dynamic>(detcfacture.GetProduitInfo(mycontext.detcfactures.Where(x => x.detcdevisid != null && distid.Contains(Convert.ToInt64(x.detcdevisid)))));
                    if (dets != null)
                    {
                        foreach (var item in dets)
                        {
                            // Each invoice line is copied field by field into a detcc, so the grid
                            // holds one element type, and docnumero marks the row as coming from
                            // an invoice. Because item is dynamic, a missing member or a null
                            // cfacture only fails at run time and ends in the catch below.
                            _Listedets.Add(new detcc
                            {
                                docnumero = "Facture: " + item.cfacture.cfacturenumero.ToString(),
                                qte = item.qte,
                                produitid = item.produitid,
                                produit = item.produit,
                                taxefamilleid = item.taxefamilleid,
                                ht = item.ht,
                                qtetrans = item.qtetrans,
                                totalht = item.totalht,
                                totalhtnet = item.totalhtnet,
                                ttc = item.ttc,
                                remise = item.remise,
                                remise2 = item.remise2,
                                totalttc = item.totalttc,
                                totalttcnet = item.totalttcnet,
                                taxe1 = item.taxe1,
                                taxe2 = item.taxe2,
                                taxe3 = item.taxe3,
                                taxe4 = item.taxe4,
                                tva = item.tva,
                                vtaxe1 = item.vtaxe1,
                                vtaxe2 = item.vtaxe2,
                                vtaxe3 = item.vtaxe3,
                                vtaxe4 = item.vtaxe4,
                                vtva = item.vtva,
                                siteid = item.siteid,
                                site = item.site,
                                date = item.date,
                                description = item.description,
                                ordre = item.ordre,
                                produit2id = item.produit2id,
                                produit2 = item.produit2,
                                prodid = item.prodid,

                            });

                        }
                    }
                }
                else if (Mytypeid == 1)
                {
                    // BL
                    distid = (from x in mycontext.detccs
                              where x.ccommandeid == Mydocumentid
                              select x.detccid).ToList();
                    _Listedets = new List<Object>(detcbl.GetProduitInfo(mycontext.detcbls.Where(x => x.detccid != null && distid.Contains(Convert.ToInt64(x.detccid))).OrderByDescending(x => x.ordre)));
                    // Invoice lines raised directly against the same order lines, matched on
                    // detccid rather than on a delivery line.
                    List<dynamic> dets = new List<dynamic>(detcfacture.GetProduitInfo(mycontext.detcfactures.Where(x => x.detccid != null && distid.Contains(Convert.ToInt64(x.detccid)))));
                    if (dets != null)
                    {
                        foreach (var item in dets)
                        {
                            // Unlike the quote case, the copy also carries detccid, detcc and the
                            // largeur, longueur and surface dimensions that detcbl holds.
                            _Listedets.Add(new detcbl
                            {
                                docnumero = "Facture: " + item.cfacture.cfacturenumero.ToString(),
                                qte = item.qte,
                                produitid = item.produitid,
                                produit = item.produit,
                                taxefamilleid = item.taxefamilleid,
                                ht = item.ht,
                                qtetrans = item.qtetrans,
                                totalht = item.totalht,
                                totalhtnet = item.totalhtnet,
                                ttc = item.ttc,
                                remise = item.remise,
                                remise2 = item.remise2,
                                totalttc = item.totalttc,
                                totalttcnet = item.totalttcnet,
                                taxe1 = item.taxe1,
                                taxe2 = item.taxe2,
                                taxe3 = item.taxe3,
                                taxe4 = item.taxe4,
                                tva = item.tva,
                                vtaxe1 = item.vtaxe1,
                                vtaxe2 = item.vtaxe2,
                                vtaxe3 = item.vtaxe3,
                                vtaxe4 = item.vtaxe4,
                                vtva = item.vtva,
                                detccid = item.detccid,
                                detcc = item.detcc,
                                siteid = item.siteid,
                                site = item.site,
                                date = item.date,
                                description = item.description,
                                largeur = item.largeur,
                                longueur = item.longueur,
                                surface = item.surface,
                                ordre = item.ordre,
                                produit2id = item.produit2id,
                                produit2 = item.produit2,
                                prodid = item.prodid,


                            });

                        }
                    }

                }
                else if (Mytypeid == 2)
                {
                    // FACTURE
                    distid = (from x in mycontext.detcbls
                              where x.cblid == Mydocumentid
                              select x.detcblid).ToList();
                    // Delivery source: only invoice lines that point at the delivery's lines
                    // through detcblid are listed, and nothing is appended after them.
                    _Listedets = new List<Object>(detcfacture.GetProduitInfo(mycontext.detcfactures.Where(x => x.detcblid != null && distid.Contains(Convert.ToInt64(x.detcblid))).OrderByDescending(x => x.ordre)));
                }
                // Reached after every branch, including an unmatched Mytypeid. It is skipped when
                // an exception jumps to the catch.
                RaisePropertyChanged("Listedets");

            }
            catch (Exception ex)
            {
                // Only the message is shown. _Listedets keeps whatever it held when the failure
                // happened, and the grid gets no change notice.
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
    }
}
