/*
 * Builds the restocking grid behind the Consulter command. It first selects stocked, non-hidden
 * products that pass the family, subfamily, supplier and product filters, with their stock at the
 * main site (or zero when all products are listed). Then, for each selected site, it sums document
 * quantities by product over the date range and merges the outgoing totals into those rows. The
 * first selected site sets qte, qtt and qtepart; the second to fourth sites each overwrite qtt and
 * reset qtepart to zero. The rows replace the bound collection, and the grid's "stk" bands are
 * relabelled with the selected sites' names.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Grid.TreeList;
using DevExpress.Xpf.Core;
using DevExpress.Utils;
using System.Resources;
using Galvalia.Model;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using Microsoft.EntityFrameworkCore;
using System.Collections;
using System.Windows;

namespace Galvalia.Views
{
    public partial class reassortViewModel: ViewModelBase
    
    {
        #pragma warning disable CA,1416
        /// <summary>
        /// The DevExpress Command attribute exposes this method to the view as a bindable command,
        /// so it runs when the user asks for the consultation.
        /// </summary>
        [Command]
        public void Consulter(object args)
        {
            try
            {
                // The start bound is cut to midnight. The end bound is moved to the last instant of
                // the end day, so every document dated on that day stays inside the range.
                DateTime? datedepart = datedebut;
                // A null start or end date stays null, and the later queries then skip that bound,
                // so the range is open on that side.
                if (datedebut != null)
                    datedepart = ((DateTime)datedebut).Date;
                DateTime? mydatefin = datefin;
                // Moving to the next midnight and stepping back one tick gives 23:59:59.9999999 of
                // the end day, so a document stamped late on that day still passes the "<=
                // mydatefin" test.
                if(datefin != null)
                    mydatefin = ((DateTime)datefin).Date.AddDays(1).AddTicks(-1);

                // Without a main site or at least one selected site there is nothing to compare,
                // so the command returns silently and leaves the previous grid contents untouched.
                if (Mysiteid == 0 || Selectedsites == null || Selectedsites.Any() != true) return;

                // These lists hold the chosen family and subfamily ids. An empty list means "no
                // restriction" in the filters applied to lstj.
                List<int> distfamilleid;
                List<int> distsousfamilleid;
                distfamilleid = new List<int>();
                distsousfamilleid = new List<int>();

                bool isfamille = true;

                if (Selectedfamilles != null)
                {
                    foreach (var item in Selectedfamilles)
                    {
                        // Each selected item is unboxed with a cast to int, so the selection must
                        // hold boxed int ids; any other type throws and ends in the message box
                        // below.
                        distfamilleid.Add((int)item);
                    };
                }

                bool issousfamille = true;
                if (Selectedsousfamilles != null)
                {
                    foreach (var item in Selectedsousfamilles)
                    { distsousfamilleid.Add((int)item);
                    };
                }

                bool isfournisseur = false;
                // A supplier id of zero or less means no supplier filter; only a positive id
                // restricts rows to that supplier.
                if (Myfournisseurid > 0)
                {
                    isfournisseur = true;
                }

                bool isproduit = false;
                // The product filter likewise needs a non-null, positive id. When it is active it
                // also narrows every per-site document query below to that single product.
                if (Myproduitid != null && Myproduitid > 0)
                {
                    isproduit = true;
                }

                if (distfamilleid.Count == 0 || distfamilleid.Count == familles.Count)
                    isfamille = false;
                if (distsousfamilleid.Count == 0 || distsousfamilleid.Count == sousfamilles.Count)
                    issousfamille = false;

                // The product catalogue is loaded once, limited to products flagged as stocked and
                // not hidden. It is materialised with ToList so both branches can join and project
                // against it in memory.
                var def = produit.GetProduitInfo2(mycontext.produits.AsNoTracking().Where(x=>x.isstock == true && x.ismasque == false)).ToList();


                List<journalproduit> lstj = new();


                // Mode 0 lists only products that have stock at the main site. Any other mode
                // lists every catalogue product, with its stock set to zero.
                if (SelectedMode0Index == 0)//En stock seulement
                {
                    // Stock rows are read for the main site only, with a null produit2id and a
                    // positive quantity (the inner condition is always true in this branch). Only
                    // products found in the catalogue survive the inner join. The family,
                    // subfamily, supplier and product filters are then applied in memory.
                    lstj = (from l1 in mycontext.stocks.AsNoTracking().Where(x=>x.siteid == Mysiteid && x.produit2id == null && (SelectedMode0Index == 0 ? x.qtestock > 0 : true)).ToList()
                            join l2 in def on l1.produitid equals l2.produitid
                            select new journalproduit()
                            {
                                produitid = l1.produitid,
                                produit = l2,
                                familleid = l2.familleid,
                                sousfamilleid = l2.sousfamilleid,
                                categoryid = l2.categoryid,
                                fournisseurid = l2.fournisseurid ?? 0,
                                qtestock = l1.qtestock,
                                ttc = l2.ttc_vente,
                                tiers = l2.fournisseur != null ? l2.fournisseur.nom : "",
                                sousfamillelibelle = l2.sousfamille != null ? l2.sousfamille.sousfamillelibelle : "",
                                famillelibelle = l2.famille != null ? l2.famille.famillelibelle : ""

                            }
                    ).Where(p => (!distfamilleid.Any() || distfamilleid.Contains(p.familleid)) &&
                    (!distsousfamilleid.Any() || distsousfamilleid.Contains(p.sousfamilleid)) &&
                    (!isfournisseur || (p.fournisseurid == Myfournisseurid)) &&
                    (!isproduit || (p.produit.produitid == Myproduitid))
                    ).ToList();
                }
                else//En stock + non en stock
                {
                    
                      // Every catalogue product becomes a row with qtestock 0, so the later qtt
                      // computation treats all of the product's outgoing quantity as the quantity
                      // to restock. The same four filters as the stock branch are applied.
                      lstj = (from l2 in def
                            select new journalproduit()
                            {
                                produitid = l2.produitid,
                                produit = l2,
                                familleid = l2.familleid,
                                sousfamilleid = l2.sousfamilleid,
                                categoryid = l2.categoryid,
                                fournisseurid = l2.fournisseurid ?? 0,
                                qtestock = 0,
                                ttc = l2.ttc_vente,
                                tiers = l2.fournisseur != null ? l2.fournisseur.nom : "",
                                sousfamillelibelle = l2.sousfamille != null ? l2.sousfamille.sousfamillelibelle : "",
                                famillelibelle = l2.famille != null ? l2.famille.famillelibelle : ""

                            }
                    ).Where(p => (!distfamilleid.Any() || distfamilleid.Contains(p.familleid)) &&
                    (!distsousfamilleid.Any() || distsousfamilleid.Contains(p.sousfamilleid)) &&
                    (!isfournisseur || (p.fournisseurid == Myfournisseurid)) &&
                    (!isproduit || (p.produit.produitid == Myproduitid))
                    ).ToList();
                }


                // iitem1 counts the selected sites in iteration order. The merge below uses it to
                // decide which columns the current site writes.
                int iitem1 = 0;

                foreach (var ss in Selectedsites)
                {
                    // The selection holds site ids. The matching site object supplies the id used
                    // by every query in this iteration.
                    var gg = sites.Where(x => x.siteid == (int)ss).FirstOrDefault();

                    iitem1++;

                    // SelectedModeIndex chooses the stock filter: 0 keeps stock at or below zero,
                    // 1 keeps stock at or below the product's stock_min, and any other value keeps
                    // every row.
                    var detstock = stock.Getstockreassort(mycontext.stocks.AsNoTracking().Where(x => x.siteid == gg.siteid))
                        .Where(x => SelectedModeIndex == 0 ? x.qtestock <= 0 : (SelectedModeIndex == 1 ? x.qtestock <= x.produit.stock_min : true));

                    List<journalproduit> lstjcons = new();

                    // Each document query follows the same pattern. The Where clause, including
                    // the date read from the parent document header, runs in the database. ToList
                    // then loads the matching lines, and grouping by produitid sums their qte in
                    // memory, giving one total per product.
                    var detfbl = (from l1 in mycontext.detfbls.AsNoTracking().Where(x=>x.siteid == gg.siteid && (isproduit == false || x.produitid == Myproduitid) && (datedepart == null || x.fbl.fbldate >= datedepart) && (mydatefin == null || x.fbl.fbldate <= mydatefin)).ToList()
                                  group l1 by l1.produitid).AsEnumerable().Select(l1 => new journalproduit()
                                  {
                                      qte = l1.Sum(v => v.qte),
                                      produitid = l1.Key
                                  }).ToList();
                    lstjcons.AddRange(detfbl);

                    // Transfers enter this tally when the site is the receiving one
                    // (siterecepteurid), not the sending one.
                    var detbontransfert = (from l1 in mycontext.detbontransferts.AsNoTracking().Where(x => x.siterecepteurid == gg.siteid && (isproduit == false || x.produitid == Myproduitid) && (datedepart == null || x.bontransfert.bontransfertdate >= datedepart) && (mydatefin == null || x.bontransfert.bontransfertdate <= mydatefin)).ToList()
                                  group l1 by l1.produitid).AsEnumerable().Select(l1 => new journalproduit()
                                  {
                                      qte =  l1.Sum(v => v.qte),
                                      produitid = l1.Key
                                  }).ToList();
                    lstjcons.AddRange(detbontransfert);

                    // Supplier invoice lines linked to a delivery line (detfblid set) are
                    // excluded. Their quantity is already counted through that delivery.
                    var detffacture = (from l1 in mycontext.detffactures.AsNoTracking().Where(x => x.siteid == gg.siteid && (isproduit == false || x.produitid == Myproduitid) && x.detfblid == null && (datedepart == null || x.ffacture.ffacturedate >= datedepart) && (mydatefin == null || x.ffacture.ffacturedate <= mydatefin)).ToList()
                                   group l1 by l1.produitid).AsEnumerable().Select(l1 => new journalproduit()
                                    {
                                        qte = l1.Sum(v => v.qte),
                                        produitid = l1.Key
                                    }).ToList();
                    lstjcons.AddRange(detffacture);

                    // A product can appear in several of the three incoming lists. Regrouping sums
                    // them into one total per product, for example 10 delivered plus 4 received by
                    // transfer plus 2 invoiced gives 16.
                    var detjprint = (from l1 in lstjcons
                                       group l1 by l1.produitid).AsEnumerable().Select(l1 => new journalproduit()
                                       {
                                           qte = l1.Sum(v => v.qte),
                                           produitid = l1.Key
                                       }).ToList();

                    List<journalproduit> lstjsortie = new();

                    // Outgoing quantities follow the same pattern over customer delivery lines for
                    // this site.
                    var detcbl = (from l1 in mycontext.detcbls.AsNoTracking().Where(x => x.siteid == gg.siteid && (isproduit == false || x.produitid == Myproduitid) && (datedepart == null || x.cbl.cbldate >= datedepart) && (mydatefin == null || x.cbl.cbldate <= mydatefin)).ToList()
                                  group l1 by l1.produitid).AsEnumerable().Select(l1 => new journalproduit()
                                  {
                                      qte = l1.Sum(v => v.qte),
                                      produitid = l1.Key
                                  }).ToList();
                    lstjsortie.AddRange(detcbl);

                    // Customer invoice lines tied to a delivery line (detcblid set) are skipped,
                    // since that delivery line is already counted in detcbl.
                    var detcfacture = (from l1 in mycontext.detcfactures.AsNoTracking().Where(x => x.siteid == gg.siteid && (isproduit == false || x.produitid == Myproduitid) && x.detcblid == null && (datedepart == null || x.cfacture.cfacturedate >= datedepart) && (mydatefin == null || x.cfacture.cfacturedate <= mydatefin)).ToList()
                                  group l1 by l1.produitid).AsEnumerable().Select(l1 => new journalproduit()
                                  {
                                      qte = l1.Sum(v => v.qte),
                                      produitid = l1.Key
                                  }).ToList();
                    lstjsortie.AddRange(detcfacture);

                    // Here the same transfer lines are matched on siteid, so transfers sent from
                    // this site count as outgoing.
                    var detbontransfertsortie = (from l1 in mycontext.detbontransferts.AsNoTracking().Where(x => x.siteid == gg.siteid && (isproduit == false || x.produitid == Myproduitid) && (datedepart == null || x.bontransfert.bontransfertdate >= datedepart) && (mydatefin == null || x.bontransfert.bontransfertdate <= mydatefin)).ToList()
                                  group l1 by l1.produitid).AsEnumerable().Select(l1 => new journalproduit()
                                  {
                                      qte = l1.Sum(v => v.qte),
                                      produitid = l1.Key
                                  }).ToList();
                    lstjsortie.AddRange(detbontransfertsortie);

                    // The three outgoing lists are merged into one total per product, for example
                    // 7 delivered plus 3 invoiced plus 2 transferred out gives 12.
                    var detjsortie = (from l1 in lstjsortie
                                       group l1 by l1.produitid).AsEnumerable().Select(l1 => new journalproduit()
                                       {
                                           qte = l1.Sum(v => v.qte),
                                           produitid = l1.Key
                                       }).ToList();

                        // The merge rebuilds lstj from itself for the first four sites only. A
                        // fifth or later selected site is still queried, but its results change no
                        // row.
                        if (iitem1 == 1)
                        {
                            // The left joins keep every row of lstj even when a site has no
                            // matching stock, incoming or outgoing entry. The null-conditional
                            // accesses then fall back to zero.
                            lstj = (from l1 in lstj
                                   join l2 in detstock on l1.produitid equals l2.produitid into Details
                                   from m in Details.DefaultIfEmpty()
                                   join l3 in detjprint on l1.produitid equals l3.produitid into det3
                                   from m3 in det3.DefaultIfEmpty()
                                   join l4 in detjsortie on l1.produitid equals l4.produitid into det4
                                   from m4 in det4.DefaultIfEmpty()
                                    select new journalproduit()
                                    {
                                        // Product fields are re-read from the attached catalogue
                                        // product, while qtestock keeps the main-site stock taken
                                        // from the earlier row.
                                        produitid = l1.produitid,
                                        produit = l1.produit,
                                        familleid = l1.produit.familleid,
                                        sousfamilleid = l1.produit.sousfamilleid,
                                        categoryid = l1.produit.categoryid,
                                        fournisseurid = l1.produit.fournisseurid ?? 0,
                                        qtestock = l1.qtestock,

                                        qte = m4?.qte ?? 0,
                                        qtt = ((m4?.qte ?? 0) - l1.qtestock) >= 0 ? ((m4?.qte ?? 0) - l1.qtestock) : 0,
                                        qtepart = (m4?.qte ?? 0) >= 0 ? 0 : (m4?.qte ?? 0),
                                        ttc = l1.produit.ttc_vente,
                                        tiers = l1.produit.fournisseur != null ? l1.produit.fournisseur.nom : "",
                                        sousfamillelibelle = l1.produit.sousfamille != null ? l1.produit.sousfamille.sousfamillelibelle : "",
                                        famillelibelle = l1.produit.famille != null ? l1.produit.famille.famillelibelle : ""

                                    }
                                   ).ToList();
                        }
                        else if (iitem1 == 2)
                        {
                            // From the second site on, qte keeps the value set by the first site.
                            // qtt is replaced by this site's outgoing total, without subtracting
                            // stock, and qtepart is reset to zero.
                            lstj = (from l1 in lstj
                                   join l2 in detstock on l1.produitid equals l2.produitid into Details
                                   from m in Details.DefaultIfEmpty()
                                   join l3 in detjprint on l1.produitid equals l3.produitid into det3
                                   from m3 in det3.DefaultIfEmpty()
                                   join l4 in detjsortie on l1.produitid equals l4.produitid into det4
                                   from m4 in det4.DefaultIfEmpty()
                                    select new journalproduit()
                                    {
                                        produitid = l1.produitid,
                                        produit = l1.produit,
                                        familleid = l1.produit.familleid,
                                        sousfamilleid = l1.produit.sousfamilleid,
                                        categoryid = l1.produit.categoryid,
                                        fournisseurid = l1.produit.fournisseurid ?? 0,
                                        qtestock = l1.qtestock,

                                        qte = l1.qte,
                                        qtt = m4?.qte ?? 0,
                                        qtepart = 0,
                                        ttc = l1.produit.ttc_vente,
                                        tiers = l1.produit.fournisseur != null ? l1.produit.fournisseur.nom : "",
                                        sousfamillelibelle = l1.produit.sousfamille != null ? l1.produit.sousfamille.sousfamillelibelle : "",
                                        famillelibelle = l1.produit.famille != null ? l1.produit.famille.famillelibelle : ""
                                    }
                                   ).ToList();
                        }
                        else if (iitem1 == 3)
                        {
                            // Same projection as for the second site: qtt now reflects the third
                            // selected site's outgoing total.
                            lstj = (from l1 in lstj
                                   join l2 in detstock on l1.produitid equals l2.produitid into Details
                                   from m in Details.DefaultIfEmpty()
                                   join l3 in detjprint on l1.produitid equals l3.produitid into det3
                                   from m3 in det3.DefaultIfEmpty()
                                   join l4 in detjsortie on l1.produitid equals l4.produitid into det4
                                   from m4 in det4.DefaultIfEmpty()
                                    select new journalproduit()
                                    {
                                        produitid = l1.produitid,
                                        produit = l1.produit,
                                        familleid = l1.produit.familleid,
                                        sousfamilleid = l1.produit.sousfamilleid,
                                        categoryid = l1.produit.categoryid,
                                        fournisseurid = l1.produit.fournisseurid ?? 0,
                                        qtestock = l1.qtestock,

                                        qte = l1.qte,
                                        qtt = m4?.qte ?? 0,
                                        qtepart = 0,
                                        ttc = l1.produit.ttc_vente,
                                        tiers = l1.produit.fournisseur != null ? l1.produit.fournisseur.nom : "",
                                        sousfamillelibelle = l1.produit.sousfamille != null ? l1.produit.sousfamille.sousfamillelibelle : "",
                                        famillelibelle = l1.produit.famille != null ? l1.produit.famille.famillelibelle : ""
                                    }
                                   ).ToList();
                        }
                        else if (iitem1 == 4)
                        {
                            // Same projection again for the fourth selected site. After this
                            // branch, qtt always holds the outgoing total of the last of the first
                            // four sites that were processed.
                            lstj = (from l1 in lstj
                                   join l2 in detstock on l1.produitid equals l2.produitid into Details
                                   from m in Details.DefaultIfEmpty()
                                   join l3 in detjprint on l1.produitid equals l3.produitid into det3
                                   from m3 in det3.DefaultIfEmpty()
                                   join l4 in detjsortie on l1.produitid equals l4.produitid into det4
                                   from m4 in det4.DefaultIfEmpty()
                                    select new journalproduit()
                                    {
                                        produitid = l1.produitid,
                                        produit = l1.produit,
                                        familleid = l1.produit.familleid,
                                        sousfamilleid = l1.produit.sousfamilleid,
                                        categoryid = l1.produit.categoryid,
                                        fournisseurid = l1.produit.fournisseurid ?? 0,
                                        qtestock = l1.qtestock,

                                        qte = l1.qte,
                                        qtt = m4?.qte ?? 0,
                                        qtepart = 0,
                                        ttc = l1.produit.ttc_vente,
                                        tiers = l1.produit.fournisseur != null ? l1.produit.fournisseur.nom : "",
                                        sousfamillelibelle = l1.produit.sousfamille != null ? l1.produit.sousfamille.sousfamillelibelle : "",
                                        famillelibelle = l1.produit.famille != null ? l1.produit.famille.famillelibelle : ""
                                    }
                                   ).ToList();
                        }
                }

                // The backing field is replaced rather than edited, sorted by product code and
                // then supplier name. The notification on the next line tells bindings on
                // detjournalproduits to read the new collection.
                _detjournalproduits = new ObservableCollection<journalproduit>(lstj.OrderBy(x => x.produit.produitcode).ThenBy(x => x.tiers));
                // The property name is passed as a string, so it must match the bound property's
                // name exactly or the grid will not refresh.
                RaisePropertyChanged("detjournalproduits");

                #region  reassortViewModel.mygrid.Bands where Name startsWith 'stk' visible=false
                // All bands whose name starts with "stk" are hidden first, so bands used by an
                // earlier consultation with more selected sites do not stay visible.
                IEnumerable<GridControlBand> bandesstock = from l in mygrid.Bands where l.Name.StartsWith("stk") select l;
                foreach (var item in bandesstock)
                {
                    item.Visible = false;
                }
                #endregion

                // The counter is reset to 1 so the first selected site maps to band "stk2", the
                // second to "stk3", and so on, in the same order as the merge loop.
                iitem1 = 1;
                // The qtestock column is titled with the main site's label, because that column
                // always shows stock at Mysiteid. If the column or the site is not found,
                // FirstOrDefault returns null and the exception lands in the message box.
                mygrid.Columns.Where(x => x.FieldName == "qtestock").FirstOrDefault().Header = Lookupsite.Where(x => x.siteid == Mysiteid).FirstOrDefault().libelle;
                string nnstk = "";
                foreach (var ss in Selectedsites)
                {
                    var bb = sites.Where(x=>x.siteid == (int)ss).FirstOrDefault();

                    iitem1++;

                    nnstk = "stk" + iitem1;
                    DevExpress.Xpf.Grid.GridControlBand items = mygrid.Bands.Where(x => x.Name == nnstk).FirstOrDefault();
                    // A site whose numbered band does not exist in the grid is skipped, so its
                    // name is never shown.
                    if (items != null)
                    {
                        items.Header= bb.libelle;
                        items.Visible = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in querying, merging or updating the grid stops the command and only
                // shows the exception message. Partial updates made before the failure, such as
                // the replaced collection, remain.
                DXMessageBox.Show(ex.Message);
            }
        }
    }
}
