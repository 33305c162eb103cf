/*
 * Builds the rows of the dispatching grid. It reads the filter selections from the view and
 * queries products, ticket sales, stock and today's dispatch records through mycontext. It then
 * assembles dispatchingdata rows per product and selected site. Each selection list becomes a
 * boolean switch, so an empty or complete selection turns that filter off. A discount filter is
 * resolved against the promotion code's active tier before the product query, and an optional
 * top-sellers limit trims the products once sales are grouped. Per-site left joins merge sales,
 * stock and dispatch figures, and the filtered, sorted result becomes Listedets and the grid's
 * data source before InitializePivot runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using System.Windows.Input;
using X = Microsoft.EntityFrameworkCore;
using System.ComponentModel;
using System.ServiceProcess;
using Dapper;
using System.Net.NetworkInformation;
using Microsoft.EntityFrameworkCore;
using System.Net.Http;
using System.Net.Http.Json;
using Syncfusion.XlsIO;
using Microsoft.Web.WebView2.Wpf;
using System.Windows.Documents;
using Galvalia.Views;
using System.Xml.Linq;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour dispatchingView.xaml
    /// </summary>
    public partial class dispatchingView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Rebuilds Listedets from scratch and binds it to mygrid; obj, when it is a boxed long,
        /// pins the whole computation to that single product id instead of the search box. Any
        /// exception is caught and shown as its message, and the progress dialog is closed
        /// afterwards on both paths.
        /// </summary>
        private void Afficherancien(object obj) { try
            {
                // Starts from an empty collection so rows from a previous run never mix in; mygrid
                // only sees the new list at the end, so a failure leaves the grid on its previous
                // source.
                Listedets = new ObservableCollection<dispatchingdata>();
                // The progress dialog is stored in the pb field and closed after the try/catch, so
                // it is dismissed whether the build succeeds or throws.
                pb = new ProgressDialog();
                pb.SetProgressProprity(1, 100, false);
                pb.Show();
                pb.UpdateProgress(10);



                // Id lists filled from the view's current selections; each is turned into an is...
                // flag further down.
                var distfamilleid = new List<int>();
                var distsousfamilleid = new List<int>();
                var distsaisons = new List<int>();
                var distrayons = new List<int>();
                var distsiteid = new List<int>();
                var distremise = new List<decimal>();
                bool issite = true;

                long myproduitid = 0;
                // Only a boxed long counts as a product id; any other argument, including an int,
                // falls back to the search text.
                if (obj != null && obj is long)
                {
                    myproduitid = (long)obj;

                }
                else
                {
                    var rftxt = txtsearch.Text;
                    if (!string.IsNullOrEmpty(rftxt))
                    {
                        // The search text matches reference, barcode2 or produitcode, and only the
                        // first product found is used; no match leaves myproduitid at 0, meaning
                        // no single-product restriction.
                        var myproducts = mycontext.produits.AsNoTracking().FirstOrDefault(x => x.reference == rftxt || x.barcode2 == rftxt || x.produitcode == rftxt);
                        if (myproducts != null)
                        {
                            myproduitid = myproducts.produitid;
                        }

                    }
                }

                bool isfamille = true;
                if (Selectedsites != null)
                {

                    distsiteid = new List<int>();

                    // Selected items are read through dynamic, so each one must expose the named
                    // property at run time or the binder throws and the catch block reports it.
                    foreach (dynamic item in Selectedsites)
                    {
                        distsiteid.Add(item.siteid);
                    }
                }

                if (Selectedfamilles != null)
                {
                    foreach (dynamic item in Selectedfamilles)
                    {
                        distfamilleid.Add(item.familleid);
                    }
                }

                var issousfamille = true;

                if (Selectedsousfamilles != null)
                {
                    foreach (dynamic item in Selectedsousfamilles)
                    {
                        distsousfamilleid.Add(item.sousfamilleid);
                    }
                }

                var issaison = true;

                if (Selectedsaisons != null)
                {
                    foreach (dynamic item in Selectedsaisons)
                    {
                        distsaisons.Add(item.category4id);
                    }
                }

                var israyon = true;

                if (Selectedrayons != null)
                {
                    foreach (dynamic item in Selectedrayons)
                    {
                        distrayons.Add(item.categoryid);
                    }
                }

                var isremise = false;

                if (Selectedremises != null)
                {
                    foreach (var item in Selectedremises)
                    {
                        // Negative discounts are dropped here; zero is kept so the zero-only
                        // test below can be true from this list.
                        if (item >= 0)
                        {
                            distremise.Add(item);

                        }
                    }
                }




                var isfournisseur = false;
                if (Myfournisseurid != null) isfournisseur = true;

                // The discount filter is active as soon as at least one non-negative discount is
                // selected.
                if (distremise.Any()) isremise = true;

                // Selecting nothing or every entry both disable a filter; for example, with 4
                // families and 4 selected, isfamille is false and no family test is applied.
                if (distfamilleid.Count == 0 || distfamilleid.Count == familles.Count) isfamille = false;
                if (distsousfamilleid.Count == 0 || distsousfamilleid.Count == sousfamilles.Count) issousfamille = false;
                // Because the season and department tests also require a non-null id, selecting
                // all entries is not the same as filtering by all of them: products without a
                // season or department stay in only when the filter is off.
                if (distsaisons.Count == 0 || distsaisons.Count == saisons.Count) issaison = false;
                if (distrayons.Count == 0 || distrayons.Count == rayons.Count) israyon = false;

                if (distsiteid.Count == 0 || distsiteid.Count == sites.Count) issite = false;


                var isstocktheorique = false;
                isstocktheorique = combostock.SelectedIndex == 0 ? true : false;




                var numticket = 0;
                // "Tous" means no top-sellers limit; any other text is parsed as the number of
                // best sellers to keep (for example "20"), and non-numeric text throws and reaches
                // the catch block.
                if (combovente.Text != "Tous") numticket = Convert.ToInt32(combovente.Text);
                var vdatedeb = datedebut is null ? null : datedebut;
                var vdatefin = datefin is null ? null : datefin;


                pb.UpdateProgress(20);

                var myproduits = new List<produitctview>();

                var detprodpromo = new List<long>();

                var isremise0 = false;

                // isremise0 is set only when 0 is the sole selected discount; a selection like {0,
                // 10} keeps the normal discount-matching path.
                if (isremise && distremise.Any(x => x == 0))
                {


                    if (distremise.Count == 1)
                    {
                        isremise0 = true;

                    }
                }

                // detprodpromo is filled only for a promotion code with a discount selection; it
                // holds the product ids used by the discount tests in the product query.
                if (Mycodepromoid > 0)
                {

                    // Non-zero discount path: keeps products whose discount at the active tier
                    // equals one of the selected values.
                    if (isremise && !isremise0)
                    {

                        var mycodepro = mycontext.codesoldepromos.AsNoTracking().FirstOrDefault(x => x.codesoldepromoid == Mycodepromoid);

                        // The tier is chosen by the latest of datedebut5..datedebut2 whose
                        // remiseNactif flag is set and that is on or before the period start; with
                        // no period start, or none reached, the base remise column applies.
                        // Checking from tier 5 down makes the newest reached tier win.
                        int palier = datedebut != null ? mycodepro.Palieractif(datedebut.Value) : 1;
                        if (palier == 5)
                        {
                            // Each tier branch reads a different discount column (remise5 down to
                            // remise); for example, palier 3 with a selection of {20} keeps
                            // products whose remise3 is 20.
                            detprodpromo = detcodesoldepromo.GetdetInfo(mycontext.detcodesoldepromos.AsNoTracking().Where(x => x.codesoldepromoid == Mycodepromoid)).Where(x => distremise.Contains(x.remise5)).Select(x => x.produitid).ToList();
                        }
                        else if (palier == 4)
                        {
                            detprodpromo = detcodesoldepromo.GetdetInfo(mycontext.detcodesoldepromos.AsNoTracking().Where(x => x.codesoldepromoid == Mycodepromoid)).Where(x => distremise.Contains(x.remise4)).Select(x => x.produitid).ToList();
                        }
                        else if (palier == 3)
                        {
                            detprodpromo = detcodesoldepromo.GetdetInfo(mycontext.detcodesoldepromos.AsNoTracking().Where(x => x.codesoldepromoid == Mycodepromoid)).Where(x => distremise.Contains(x.remise3)).Select(x => x.produitid).ToList();
                        }
                        else if (palier == 2)
                        {
                            detprodpromo = detcodesoldepromo.GetdetInfo(mycontext.detcodesoldepromos.AsNoTracking().Where(x => x.codesoldepromoid == Mycodepromoid)).Where(x => distremise.Contains(x.remise2)).Select(x => x.produitid).ToList();
                        }
                        else
                        {
                            detprodpromo = detcodesoldepromo.GetdetInfo(mycontext.detcodesoldepromos.AsNoTracking().Where(x => x.codesoldepromoid == Mycodepromoid)).Where(x => distremise.Contains(x.remise)).Select(x => x.produitid).ToList();
                        }



                    }
                    else if (isremise0)
                    {


                        // Zero-discount path: collects the products that do have a positive
                        // discount at the active tier, so the product query can exclude them and
                        // keep only undiscounted ones.
                        var mycodepro = mycontext.codesoldepromos.AsNoTracking().FirstOrDefault(x => x.codesoldepromoid == Mycodepromoid);

                        int palier = datedebut != null ? mycodepro.Palieractif(datedebut.Value) : 1;
                        if (palier == 5)
                        {
                            detprodpromo = detcodesoldepromo.GetdetInfo(mycontext.detcodesoldepromos.AsNoTracking().Where(x => x.codesoldepromoid == Mycodepromoid)).Where(x => x.remise5 > 0).Select(x => x.produitid).ToList();
                        }
                        else if (palier == 4)
                        {
                            detprodpromo = detcodesoldepromo.GetdetInfo(mycontext.detcodesoldepromos.AsNoTracking().Where(x => x.codesoldepromoid == Mycodepromoid)).Where(x => x.remise4 > 0).Select(x => x.produitid).ToList();
                        }
                        else if (palier == 3)
                        {
                            detprodpromo = detcodesoldepromo.GetdetInfo(mycontext.detcodesoldepromos.AsNoTracking().Where(x => x.codesoldepromoid == Mycodepromoid)).Where(x => x.remise3 > 0).Select(x => x.produitid).ToList();
                        }
                        else if (palier == 2)
                        {
                            detprodpromo = detcodesoldepromo.GetdetInfo(mycontext.detcodesoldepromos.AsNoTracking().Where(x => x.codesoldepromoid == Mycodepromoid)).Where(x => x.remise2 > 0).Select(x => x.produitid).ToList();
                        }
                        else
                        {
                            detprodpromo = detcodesoldepromo.GetdetInfo(mycontext.detcodesoldepromos.AsNoTracking().Where(x => x.codesoldepromoid == Mycodepromoid)).Where(x => x.remise > 0).Select(x => x.produitid).ToList();
                        }
                    }

                }




                // Product rows come from produitctviews without tracking since they are only read.
                var det = mycontext.produitctviews.AsNoTracking();


                // The query is filtered in the database, then sorted by ordree in memory after
                // ToList. A single product (myproduitid > 0) bypasses both discount tests.
                // Otherwise a non-zero discount selection keeps only detprodpromo products, and a
                // zero-only selection removes them.
                myproduits = det.Where(x => true
                && (myproduitid <= 0 || x.produitid == myproduitid)
                && (!isfournisseur || x.fournisseurid == Myfournisseurid)
                && (!issaison || (x.category4id != null && distsaisons.Contains((int)x.category4id)))
                && (!israyon || (x.categoryid != null && distrayons.Contains((int)x.categoryid)))
                && (!isfamille || distfamilleid.Contains(x.familleid))
                && (!issousfamille || distsousfamilleid.Contains(x.sousfamilleid))
                && (!isremise || isremise0 || myproduitid > 0 || detprodpromo.Contains(x.produitid))
                && (!isremise0 || myproduitid > 0 || !detprodpromo.Any(vv => vv == x.produitid))
                ).ToList().OrderBy(x => x.ordree).ToList();




                var det2 = mycontext.statdetcticketviews.AsNoTracking();


                // Sales are filtered by the same criteria plus dates and sites, then grouped in
                // memory by product, variant and site. Groups whose quantities net to zero are
                // dropped, for example sales of 3 and returns of -3. Only produit2id, produitid,
                // qte and siteid are carried into the grouped rows.
                var mydetts = det2.Where(x => true
                      && (myproduitid <= 0 || x.produitid == myproduitid)
                      && (datedebut == null || (x.datedocument >= vdatedeb))
                      && (datefin == null || (x.datedocument <= vdatefin))
                      && (!issite || distsiteid.Contains((int)x.siteid))
                      && (!isfournisseur || x.fournisseurid == Myfournisseurid)
                      && (!issaison || (x.category4id != null && distsaisons.Contains((int)x.category4id)))
                      && (!israyon || (x.categoryid != null && distrayons.Contains((int)x.categoryid)))
                      && (!isfamille || distfamilleid.Contains(x.familleid))
                      && (!issousfamille || distsousfamilleid.Contains(x.sousfamilleid))
                      ).ToList().GroupBy(x => new { x.produitid, x.produit2id, x.siteid }).Where(x => x.Sum(a => a.qte) != 0).
                      Select(x => new statdetcticketview()
                      {
                          produit2id = x.Key.produit2id,
                          produitid = x.Key.produitid,
                          qte = x.Sum(j => j.qte),
                          siteid = x.Key.siteid
                      }).ToList();

                // The top-sellers limit applies only when browsing, not when a single product is
                // shown.
                if (myproduitid <= 0 && numticket > 0)
                {


                    // Quantities are summed across all sites before ranking; with numticket 10,
                    // the ten products with the highest total quantity are kept and myproduits is
                    // re-sorted by ordree.
                    var produitticket = mydetts.GroupBy(x => x.produitid).Select(x => new statdetcticketview() { produitid = x.Key, qte = x.Sum(j => j.qte) }).OrderByDescending(x => x.qte).Take(numticket).ToList();
                    var lsprodid = produitticket.Select(x => x.produitid).ToList();
                    myproduits = myproduits.Where(x => lsprodid.Contains(x.produitid)).OrderBy(x => x.ordree).ToList();


                }


                // Stock mode index 0 keeps only stock rows with positive physical or virtual
                // quantity; any other index keeps every row.
                var modetypestkid = combotypestock.SelectedIndex;

                // Stock rows restricted to site 101.
                var detstocks = mycontext.stock2s.AsNoTracking().Where(x =>
                true
                && (myproduitid <= 0 || x.produitid == myproduitid)
                && (x.siteid == 101)
                && (modetypestkid != 0 || (x.qtestock > 0 || x.stockvirtuel > 0)
                )).ToList();

                // Stock rows for all sites, split per site inside the loop and used for each row's
                // site stock and display order.
                var detstocksprom = mycontext.stock2s.AsNoTracking().Where(x => (myproduitid <= 0 || x.produitid == myproduitid)
              && (modetypestkid != 0 || (x.qtestock > 0 || x.stockvirtuel > 0)
              )).ToList();

                // Total stock per variant across all sites, without the stock-mode filter; it
                // feeds qtestockprom and qtestockpromvirt.
                var detstocks2 = mycontext.stock2s.AsNoTracking().Where(x => myproduitid <= 0 || x.produitid == myproduitid).GroupBy(x => x.produit2id).Select(x => new stock2() { produit2id = x.Key, qtestock = x.Sum(j => j.qtestock), stockvirtuel = x.Sum(j => j.stockvirtuel) }).ToList();



                // Only selected sites are visited, ordered by their ordre; with no site selected,
                // no rows are produced.
                foreach (var site2 in sites.Where(x => distsiteid.Contains(x.siteid)).OrderBy(x => x.ordre).ToList() )
                {
                    var detts = mydetts.Where(x => x.siteid == site2.siteid).ToList();

                    var detst = detstocksprom.Where(x => x.siteid == site2.siteid).ToList();

                    // Dispatch lines of mode 0 received by this site and created on the current
                    // local date; they are not grouped, so several lines for one variant yield
                    // several grid rows.
                    var detdispatchings = mycontext.detdispatchings.AsNoTracking().Where(x => x.modeid == 0
                    && x.siterecepteurid == site2.siteid && x.datecreation.Date == DateTime.Now.Date).ToList();


                    // Mode 1 lines of today for this site, summed per variant into one row whose
                    // siteid is set to 100 and whose receiving site comes from the first line of
                    // the group.
                    var detdispatchings2 = mycontext.detdispatchings.AsNoTracking().Where(x => x.modeid == 1
                    && x.siterecepteurid == site2.siteid && x.datecreation.Date == DateTime.Now.Date).GroupBy(x => x.produit2id).Select(x => new detdispatching() { produit2id = x.Key, siterecepteurid = (x.FirstOrDefault().siterecepteurid), siteid = 100, qte = (x.Sum(a => a.qte)) }).ToList();


                    // Left joins on produit2id keep every product even without sales, stock or
                    // dispatch data, with missing values mapped to 0 or an empty string. A variant
                    // matched by several rows in any joined list produces one output row per
                    // combination.
                    var mydatas = (from l1 in   myproduits
                                  join l2 in detstocks2 on l1.produit2id equals l2.produit2id into prods2
                                  from prod2 in prods2.DefaultIfEmpty()

                                  join stk2 in detstocks on l1.produit2id equals stk2.produit2id into stks2
                                  from stk in stks2.DefaultIfEmpty()

                                  join det4 in detts on l1.produit2id equals det4.produit2id into prods4
                                  from prod4 in prods4.DefaultIfEmpty()

                                  join det5 in detst on l1.produit2id equals det5.produit2id into prods5
                                  from prod5 in prods5.DefaultIfEmpty()

                                  join det6 in detdispatchings on (long?)l1.produit2id equals det6.produit2id into prods6
                                  from prod6 in prods6.DefaultIfEmpty()

                                  join det7 in detdispatchings2 on (long?)l1.produit2id equals det7.produit2id into prods7
                                  from prod7 in prods7.DefaultIfEmpty()


                                  select new dispatchingdata()
                                  {
                                      // qtetheo below is site stock plus virtual stock, for
                                      // example 5 physical and 2 virtual give 7.
                                      siteid =site2.siteid,
                                      site = site2.code,
                                      codebar = l1.barcode2,
                                      reference = l1.reference,
                                      produit2id = l1.produit2id,
                                      produitid = l1.produitid,
                                      orderdisplay = prod5 is null ? "" : prod5.orderdisplay,
                                      qtvmin = l1.qtymin is null ? 0 : (decimal)l1.qtymin,
                                      qtvmax = l1.qtymax is null ? 0 : (decimal)l1.qtymax,
                                      ordree = l1.ordree,
                                      designation = l1.designation2,
                                      remise = prod4 is null ? 0 : prod4.remise,
                                      saisonid = l1.category4id,
                                      saison = l1.category4,
                                      montspro = prod4 is null ? 0 : prod4.montantpromo,
                                      montnpro = prod4 is null ? 0 : prod4.montanthorspromo,
                                      colorcode = l1.colorcode,
                                      fournisseurid = l1.fournisseurid is null ? 0 : (long)l1.fournisseurid,
                                      fournisseur = l1.foruniqueref,
                                      checkqty = 0,
                                      description = l1.description2,
                                      qte_prom =prod6 is null ? 0 : prod6.qte,
                                      xreference = l1.produitcode,
                                      ordreesite = site2.ordre,
                                      sitesrcid = prod7 is null ? 0 : prod7.siterecepteurid,
                                      qtetrans = prod7 is null ? 0 : prod7.qte,
                                      qtestock = prod5 is null ? 0 : prod5.qtestock,
                                      qte_stockvirt = prod5 is null ? 0 : prod5.stockvirtuel,
                                      qtestockprom = prod2 is null ? 0 : prod2.qtestock,
                                      qtestockpromvirt = prod2 is null ? 0 : prod2.stockvirtuel,
                                      qtetheo = prod5 is null ? 0 : prod5.qtestock + prod5.stockvirtuel,
                                      qtevendusem = prod4 is null ? 0 : prod4.qte, 
                                      prix = prod4 is null ? 0 : prod4.prix,
                                      montht = prod4 is null ? 0 : prod4.montanthorspromo,
                                  }
                                 ).ToList();

                    // AddRange on the ObservableCollection is expected to come from an extension
                    // method in the project.
                    Listedets.AddRange(mydatas);


                }

                // Progress values are fixed milestones and do not measure the remaining work.
                pb.UpdateProgress(30);

                pb.UpdateProgress(40);

                // The final in-memory pass re-applies the supplier, season and site filters and
                // orders rows by product order, then site order. Inside the lambda, Listedets
                // still reads the per-site list because the new collection is fully built before
                // the property is reassigned. The remise clause only filters when 0 is the sole
                // discount and a single product is shown, keeping that product's rows only if one
                // of them has remise 0.
                Listedets = new ObservableCollection<dispatchingdata>(Listedets.Where(x => 
                       (!isfournisseur || x.fournisseurid == Myfournisseurid)
                       && (!issaison || (x.saisonid != null && distsaisons.Contains((int)x.saisonid)))
                       && (!issite || distsiteid.Contains((int)x.siteid))
                       && (!isremise || (!isremise0 || myproduitid <= 0) || Listedets.Where(a => a.remise == 0).Select(x => x.produitid).ToList().Contains(x.produitid))
                       
               ).OrderBy(x => x.ordree).ThenBy(x => x.ordreesite));



                pb.UpdateProgress(50);

                pb.UpdateProgress(60);

                var trans2 = Listedets.Where(x => x.qtetrans == (decimal)2).FirstOrDefault();

                // The grid is given its data source before InitializePivot is called.
                mygrid.DataSource = Listedets;
                InitializePivot();
                pb.UpdateProgress(70);

                pb.UpdateProgress(80);

                pb.UpdateProgress(100);
            }

            catch (Exception ex)
            {
                // Errors from queries, parsing or dynamic binding end up here; their message is
                // shown and the grid is not rebound.
                DXMessageBox.Show(ex.Message);
            }




            // Runs after the try/catch so the dialog closes on success and on failure.
            if (pb != null) pb.Close();
        }
    }
}
