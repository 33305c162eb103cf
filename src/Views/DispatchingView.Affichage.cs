/*
 * Builds the rows for the dispatching grid. A single product comes from the argument or the search
 * box. Each filter selection becomes a list of values plus an on/off flag, and a selected
 * promotion can narrow products by its discount stage. Product rows, ticket sales per variant and
 * site, and stock are loaded once. For each site that passes the site filter, they are left-joined
 * with that site's recent pending dispatch lines into dispatchingdata rows. The rows are sorted
 * into Listedets and bound to mygrid before InitializePivot runs, with a progress dialog open
 * throughout.
 */
#pragma warning disable CS0612 // Type or member is obsolete
#pragma warning disable CS1570 // XML comment has badly formed XML
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
#pragma warning disable CA1416
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;

namespace Galvalia.Views
{
    public partial class dispatchingView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Reads the instance filter fields and controls, rebuilds Listedets and rebinds the grid.
        /// Any exception inside the try is shown as a message. The progress dialog is closed after
        /// the try, so it closes on both success and failure.
        /// </summary>
        void Afficher(object? obj)
        {
            try
            {
                // Starts from an empty collection because each site's rows are appended to it in
                // the loop below.
                Listedets=new ObservableCollection<dispatchingdata>();
                // The dialog is kept in the pb field so that the close after the try/catch can
                // reach it.
                pb = new ProgressDialog();
                pb.SetProgressProprity(1, 100);
                pb.Show();
                pb.UpdateProgress(10);
                // Each list collects the selected values of one filter. An empty list later
                // switches that filter off.
                List<int> distfamilleid= new List<int>();
                List<int> distsousfamilleid = new List<int>();
                List<int> distsaisons = new List<int>();
                List<int> distrayons = new List<int>();
                List<int> distsiteid = new List<int>();
                List<string?> disttailleid = new List<string?>();
                List<string?> distcouleurid = new List<string?>();
                List<decimal> distremise = new List<decimal>();
                // The filter flags start true and are cleared further down when nothing or
                // everything is selected.
                bool issite = true;
                long myproduitid = 0;
               
                // Only a boxed long is taken as a product id. Any other value, including a boxed
                // int, falls through to the search box.
                if (obj != null && obj is long)
                {
                    myproduitid = (long)obj;
                }
                else
                {
                    var rftxt = txtsearch.Text;
                    if (!string.IsNullOrEmpty(rftxt))
                    {
                        // Exact match on reference, barcode2 or produitcode, and the first match
                        // wins. With no match, myproduitid stays 0, which means no single-product
                        // filter.
                        var first = mycontext.produits.AsNoTracking().FirstOrDefault(x => x.reference == rftxt || x.barcode2 == rftxt|| x.produitcode== rftxt);
                        if (first != null)
                        {
                            myproduitid = first.produitid;
                        }
                    }

                }
              
                bool isfamille = true;
                if (Selectedsites != null)
                {
                    distsiteid = new List<int>();
                    foreach (var v in Selectedsites)
                    {
                        distsiteid.Add(v.siteid);
                    }
                }
                if (Selectedfamilles != null)
                {
                    foreach (var v in Selectedfamilles)
                    {
                        distfamilleid.Add(v.familleid);
                    }
                }
                bool issousfamille = true;
                if (Selectedsousfamilles != null)
                {

                    foreach (var v in Selectedsousfamilles)
                    {
                        distsousfamilleid.Add(v.sousfamilleid);
                    }
                }
                bool issaison = true;
                if (Selectedsaisons != null)
                {
                    foreach (var v in Selectedsaisons)
                    {
                        distsaisons.Add(v.category4id);
                    }
                }
                bool israyon = true;
                if (Selectedrayons != null)
                {
                    foreach (var v in Selectedrayons)
                    {
                        distrayons.Add(v.categoryid);
                    }
                }
                // Unlike the other flags, this one starts false and is only set when at least one
                // non-negative discount is selected.
                bool isremise = false;
                if (Selectedremises != null)
                {
                    foreach (var v in Selectedremises)
                    {
                        // Negative discounts are dropped here, so distremise holds only zero and
                        // positive values.
                        if(v>=0)
                        distremise.Add(v);
                    }
                }
                // The supplier filter is on whenever a supplier id is set. No count comparison is
                // made for it.
                bool isfournisseur = false;
                if (Myfournisseurid != null)
                {
                    isfournisseur = true;
                }
                // Sizes and colours are collected by their label text and later compared with
                // taillelibelle and couleurlibelle.
                if (Selectedtailles != null)
                {
                    foreach (var v in Selectedtailles)
                    {
                        disttailleid.Add(v.taillelibelle);
                    }
                }
                if (Selectedcouleurs != null)
                {
                    foreach (var v in Selectedcouleurs)
                    {
                        distcouleurid.Add(v.couleurlibelle);
                    }
                }
                bool istaille=true;
                bool iscouleur=true;
                // Selecting no item, or as many items as the full list holds, disables the filter.
                // For example, 3 of 3 sizes selected leaves istaille false, so no size condition
                // is added.
                if(disttailleid.Count==0 ||  disttailleid.Count==tailles.Count)
                {
                    istaille = false;
                }
                   if (distcouleurid.Count == 0 || distcouleurid.Count == couleurs.Count)
                {
                    iscouleur = false;
                }
                // The discount filter has no "all selected" rule: any remaining value turns it on.
                if (distremise.Any())
                {
                    isremise = true;
                }
                if (distfamilleid.Count==0||distfamilleid.Count == familles.Count)
                {
                    isfamille = false;
                }
                if (distsousfamilleid.Count==0||distsousfamilleid.Count == sousfamilles.Count)
                {
                    issousfamille = false;
                }
                if (distsaisons.Count==0 ||distsaisons.Count == saisons.Count)
                {
                    issaison = false;
                }
                if (distrayons.Count==0||distrayons.Count == rayons.Count)
                {
                    israyon = false;
                }
                // The same rule decides whether sales and the site loop are limited to the
                // selected sites.
                if (distsiteid.Count==0||distsiteid.Count == sites.Count)
                {
                    issite = false;
                }
    
                bool isstocktheorique = false;
                isstocktheorique = combostock.SelectedIndex==0;
                var venteid = 0;
                // "Tous" means no best-seller limit. Any other text is parsed as a count, for
                // example "20" keeps the 20 best-selling products. Non-numeric text throws, and
                // the catch below reports it.
                if (combovente.Text != "Tous")
                {
                    venteid = Convert.ToInt32(combovente.Text);
                }
               
                
               
                // Nullable copies of the period bounds that are compared with datedocument in the
                // sales query.
                DateTime? vdatedeb = datedebut == null ? null : datedebut;
                DateTime? vdatefin = datefin == null ? null : datefin;
                pb.UpdateProgress(20);
                // Product ids taken from the promotion details. It stays empty unless a promotion
                // is selected and a discount filter is active.
                var detprodpromo = new List<long>();
                // isremise0 needs a single selected discount equal to zero.
                var isremise0 = isremise && distremise.Where(x=>x==0).Any() && distremise.Count==1;
                if (Mycodepromoid > 0)
                {
                    // With real discount values selected, this collects the products whose
                    // discount at the active stage is one of them. For example, selected {20, 30}
                    // at stage 3 keeps products whose remise3 is 20 or 30.
                    if (isremise && !isremise0)
                    {
                        var codepromore = mycontext.codesoldepromos.AsNoTracking().FirstOrDefault(x => x.codesoldepromoid == Mycodepromoid);
                        // Chooses which discount column applies from the promotion's active
                        // stages, checking the latest stage first: if remise5actif is set and the
                        // period start is on or after datedebut5, remise5 is used, and so on down
                        // to remise when no active stage matches or no start date is set. The
                        // same stage choice is repeated in the zero-discount branch below.
                        int palier = datedebut != null ? codepromore.Palieractif(datedebut.Value) : 1;
                        if (palier == 5)
                        {
                
                                // Each branch differs only in which discount column is compared
                                // with the selected values.
                                detprodpromo = Galvalia.Model.detcodesoldepromo.GetdetInfo( mycontext.detcodesoldepromos.AsNoTracking().Where(x => x.codesoldepromoid == Mycodepromoid)).Where(x=> distremise.Contains( x.remise5)).Select(x=>x.produitid).ToList();
                        }
                        else if (palier == 4)
                        {
                            
                                detprodpromo = Galvalia.Model.detcodesoldepromo.GetdetInfo(mycontext.detcodesoldepromos.AsNoTracking().Where(x => x.codesoldepromoid == Mycodepromoid)).Where(x => distremise.Contains(x.remise4)).Select(x => x.produitid).ToList();

                        }
                        else if (palier == 3)
                        {
                           
                                detprodpromo = Galvalia.Model.detcodesoldepromo.GetdetInfo(mycontext.detcodesoldepromos.AsNoTracking().Where(x => x.codesoldepromoid == Mycodepromoid)).Where(x => distremise.Contains(x.remise3)).Select(x => x.produitid).ToList();

                        }
                        else if (palier == 2)
                        {

                                detprodpromo = Galvalia.Model.detcodesoldepromo.GetdetInfo(mycontext.detcodesoldepromos.AsNoTracking().Where(x => x.codesoldepromoid == Mycodepromoid)).Where(x => distremise.Contains(x.remise2)).Select(x => x.produitid).ToList();
                        }
                        else
                        {
                            
                                detprodpromo = Galvalia.Model.detcodesoldepromo.GetdetInfo(mycontext.detcodesoldepromos.AsNoTracking().Where(x => x.codesoldepromoid == Mycodepromoid)).Where(x => distremise.Contains(x.remise)).Select(x => x.produitid).ToList();
                        }
                    }
                    else if(isremise0)
                    {
                        var codepromore = mycontext.codesoldepromos.AsNoTracking().FirstOrDefault(x => x.codesoldepromoid == Mycodepromoid);
                        // The stage is chosen the same way as in the branch above, falling back to
                        // 1 without a start date.
                        int palier = datedebut != null ? codepromore.Palieractif(datedebut.Value) : 1;
                        if (palier == 5)
                        {

                            detprodpromo = Galvalia.Model.detcodesoldepromo.GetdetInfo(mycontext.detcodesoldepromos.AsNoTracking().Where(x => x.codesoldepromoid == Mycodepromoid)).Where(x => x.remise5>0).Select(x => x.produitid).ToList();
                        }
                        else if (palier == 4)
                        {

                            detprodpromo = Galvalia.Model.detcodesoldepromo.GetdetInfo(mycontext.detcodesoldepromos.AsNoTracking().Where(x => x.codesoldepromoid == Mycodepromoid)).Where(x => x.remise4 > 0).Select(x => x.produitid).ToList();

                        }
                        else if (palier == 3)
                        {

                            detprodpromo = Galvalia.Model.detcodesoldepromo.GetdetInfo(mycontext.detcodesoldepromos.AsNoTracking().Where(x => x.codesoldepromoid == Mycodepromoid)).Where(x => x.remise3 > 0).Select(x => x.produitid).ToList();

                        }
                        else if (palier == 2)
                        {

                            detprodpromo = Galvalia.Model.detcodesoldepromo.GetdetInfo(mycontext.detcodesoldepromos.AsNoTracking().Where(x => x.codesoldepromoid == Mycodepromoid)).Where(x => x.remise2 > 0).Select(x => x.produitid).ToList();
                        }
                        else
                        {

                            detprodpromo = Galvalia.Model.detcodesoldepromo.GetdetInfo(mycontext.detcodesoldepromos.AsNoTracking().Where(x => x.codesoldepromoid == Mycodepromoid)).Where(x => x.remise > 0).Select(x => x.produitid).ToList();
                        }
                    }
                }
                // Product and variant rows from the catalog view. Each condition applies only when
                // its flag is set, otherwise it reduces to true. The promotion conditions are
                // skipped when a single product is chosen. The rows are materialized, then ordered
                // by ordree in memory.
                var ctquery = mycontext.produitctviews.AsNoTracking().Where(x => true
                                         && (myproduitid>0 ?  x.produitid == myproduitid : true)
                                         && ( isfournisseur? x.fournisseurid == Myfournisseurid:true)
                                          && (issaison ? (x.category4id != null) && distsaisons.Contains(Convert.ToInt32(x.category4id)) : true)
                                          && (israyon ? (x.categoryid != null) && distrayons.Contains(Convert.ToInt32(x.categoryid)) : true)
                                          && (isfamille ? distfamilleid.Contains(x.familleid) : true)
                                          && (issousfamille ? distsousfamilleid.Contains(x.sousfamilleid) : true)
                                          && ((isremise && !isremise0&&myproduitid<=0) ? detprodpromo.Contains(x.produitid) : true)
                                          && ((isremise0&&myproduitid<=0) ? !detprodpromo.Any(vv=>vv==x.produitid) : true)
                                          && ((istaille) ? disttailleid.Contains(x.taillelibelle) : true)
                                          && ((iscouleur) ? distcouleurid.Contains(x.couleurlibelle) : true)
                                         ).ToList().OrderBy(x => x.ordree).ToList();

                // Ticket lines are filtered by product, inclusive date range, site and the same
                // catalog filters, but not by discount. They are grouped in memory per product,
                // variant and site. Groups whose quantities sum to zero are dropped: a sale of 5
                // and a return of -5 for one variant at one site leave no row.
                var list4 = mycontext.statdetcticketviews.AsNoTracking().Where(x => true
                                         && (myproduitid > 0 ? x.produitid == myproduitid : true)
                                         && (datedebut.HasValue ? x.datedocument >= vdatedeb : true)
                                         && (datefin.HasValue ? x.datedocument <= vdatefin : true)
                                         && (issite ? distsiteid.Contains(x.siteid) : true)
                                         && (isfournisseur ? x.fournisseurid == Myfournisseurid : true)
                                         && (issaison ? (x.category4id != null) && distsaisons.Contains((int)x.category4id) : true)
                                         && (israyon ? (x.categoryid != null) && distrayons.Contains((int)x.categoryid) : true)
                                         && (isfamille ? distfamilleid.Contains(x.familleid) : true)
                                         && (issousfamille ? distsousfamilleid.Contains(x.sousfamilleid) : true)
                                         && (istaille ? disttailleid.Any(vv => vv == x.taillelibelle) : true)
                                         && (iscouleur ? distcouleurid.Any(vv => vv == x.couleurlibelle) : true)
                                         ).ToList()
                                         .GroupBy(x => new { x.produitid, x.produit2id, x.siteid })
                                         .Where(x => x.Sum(a => a.qte) != 0)
                                         .Select(x => new statdetcticketview
                                         {
                                             produit2id = x.Key.produit2id,
                                             produitid = x.Key.produitid,
                                             qte = x.Sum(j => j.qte),
                                             siteid = x.Key.siteid
                                         }).ToList();

                // Best-seller limit, applied only without a single product. Sales are summed per
                // product over all variants and sites, sorted by quantity descending, and the
                // first venteid products are kept. Products with no sales in the period cannot be
                // kept.
                if (myproduitid <= 0 && venteid>0) {
                    var vtprod = list4.GroupBy(x => x.produitid).Select(m => new statdetcticketview
                    {
                        produitid = m.Key,
                        qte = m.Sum(j => j.qte)

                    }).OrderByDescending(x => x.qte).Take(venteid).ToList();
                    var lsprodid=vtprod.Select(x=>x.produitid).ToList();
                    // ctquery is rebuilt from the kept ids and re-sorted by ordree.
                    ctquery = (from c in ctquery where lsprodid.Contains(c.produitid) select c).OrderBy(x=>x.ordree).ToList();
                } 

                // Index 0 of the stock-type combo keeps only stock rows with positive physical or
                // virtual stock. Other indexes keep every row.
                var modetypestkid = 0;
                modetypestkid=combotypestock.SelectedIndex;
                // Stock at site 101 only. It feeds ticketvente2 and myqtetockvirtuel in every
                // site's rows.
                var detstockiests = mycontext.stock2s.AsNoTracking().Where(x => (myproduitid > 0 ? x.produitid == myproduitid : true) && x.siteid == 101
                    && (modetypestkid == 0 ? (x.qtestock > 0 || x.stockvirtuel > 0) : true)).ToList();

                // Totals per variant over all sites, ignoring the stock-type mode. For example, 3
                // at one site and -1 at another gives qtestock 2.
                var detstockiests2 = mycontext.stock2s.AsNoTracking().Where(x => myproduitid > 0 ? x.produitid == myproduitid : true)
                    .GroupBy(x => x.produit2id).Select(m =>new stock2
                                {
                                    produit2id = m.Key,
                                    qtestock = m.Sum(j => j.qtestock),
                                    stockvirtuel = m.Sum(j => j.stockvirtuel)

                                }).ToList();

                // Stock for all sites with the stock-type mode applied. The loop splits it per
                // site.
                var detstockiestsall = mycontext.stock2s.AsNoTracking().Where(x => (myproduitid > 0 ? x.produitid == myproduitid : true)
                    && (modetypestkid == 0 ? (x.qtestock > 0 || x.stockvirtuel > 0) : true)).ToList();

                // Sites are visited in their ordre. Without a site filter, every site is visited.
                foreach (var sitecourant in sites.Where(x => issite ? distsiteid.Contains(x.siteid) : true).OrderBy(x => x.ordre).ToList())
                {
                    var ventesite = list4.Where(x => x.siteid == sitecourant.siteid).ToList();
                    var stocksite = detstockiestsall.Where(x => x.siteid == sitecourant.siteid).ToList();
                    // The window start is midnight seven days before today, local time, recomputed
                    // on each pass.
                    var sevenDaysAgo = DateTime.Now.Date.AddDays(-7);
                    // Dispatch lines of the current mode, with state 0, addressed to this site and
                    // created within the window. They are reduced to one entry per variant.
                    var dispatchs = mycontext.detdispatchings.AsNoTracking().Where(x => x.typeid == Modeid && x.etatdispatchingid == 0
                        && x.siterecepteurid == sitecourant.siteid
                        && x.datecreation.Date >= sevenDaysAgo).ToList()
                        .GroupBy(x => x.produit2id)
                        .Select(group =>
                        {
                            // A single source site gives the quantity of its latest line alone.
                            // Several source sites give the sum over the latest day with siteid
                            // 100. For example, lines of 2 and 3 on the latest day plus 4 the day
                            // before give 5.
                            if (group.Select(x => x.siteid).Distinct().ToList().Count == 1)
                            {
                                var dernier = group.OrderByDescending(x => x.datecreation).First();
                                return new Galvalia.Model.detdispatching
                                {
                                    produit2id = group.Key,
                                    siterecepteurid = dernier.siterecepteurid,
                                    siteid = dernier.siteid,
                                    qte = dernier.qte
                                };
                            }
                            var maxDate = group.Max(x => x.datecreation.Date);
                            var derniers = group.Where(x => x.datecreation.Date == maxDate).ToList();
                            return new Galvalia.Model.detdispatching
                            {
                                produit2id = group.Key,
                                siterecepteurid = derniers.First().siterecepteurid,
                                siteid = 100,
                                qte = derniers.Sum(x => x.qte)
                            };
                        }).ToList();

                    // Left joins keep every product row even with no stock, sales or dispatch; a
                    // missing side yields 0 below. detstockiests2 and dispatchs hold one entry per
                    // variant. A variant can repeat only if detstockiests or stocksite holds
                    // several rows for it.
                    var ds1= ( from l1 in ctquery
                    join det2 in detstockiests2
                    on l1.produit2id equals det2.produit2id
                    into g1
                    from det2 in g1.DefaultIfEmpty()
               
                    join det3 in detstockiests
                    on l1.produit2id equals det3.produit2id
                    into g2
                    from det3 in g2.DefaultIfEmpty()
                
                    join det4 in ventesite
                   on l1.produit2id equals det4.produit2id
                   into g3
                    from det4 in g3.DefaultIfEmpty()
                    join det6 in stocksite
                    on l1.produit2id equals det6.produit2id
                    into g5
                    from det5 in g5.DefaultIfEmpty()
                    join det in dispatchs
                     on (long?)l1.produit2id equals det.produit2id
                   into g6
                    from detk in g6.DefaultIfEmpty()
               
                   select new dispatchingdata {
                       // The stock fields come from different sources. mystock and
                       // myticketstockvirtuel are totals over all sites. ticketvente2 and
                       // myqtetockvirtuel are site 101. stock3 and stockvirtuel3 are the current
                       // site. stock1/stock2 are filled only when the current site is the shop's
                       // Myshopid or Mystoreid. silenda1 is the pending dispatch quantity.
                       referenced = l1.referenced,
                       referencef = l1.produitcode,
                       promotionlibelle = l1.promotionlibelle,
                       promotionid = l1.promotionid,
                       promotionpourcentage = l1.promotionpourcentage,
                       mydesignation = l1.designation,
                       myfamille = l1.familleid + "-" + l1.famillelibelle,
                       mysousfamille = l1.sousfamilleid + "-" + l1.ssfamillelibelle,
                       mysaison = l1.category4id + "-" + l1.saisonlibelle,
                       myrayon = l1.categoryid + "-" + l1.rayonlibelle,
                       pxventettc = l1.pxventettc,
                       myremise = l1.remise,
                       mycb = l1.barcode2,
                       datemodif= l1.datelastmodif,
                        remisedebutdate=ShowDate(l1),
                        dernierprixachat = l1.dernierprixachat,
                       produitid = l1.produitid,
                       produit2id = l1.produit2id,
                       siteid = sitecourant.siteid,
                       ordree = l1.ordree,
                       ordreesite = sitecourant.ordre,
                       myticketstockvirtuel = det2 != null ? det2.stockvirtuel : (decimal?)0,
                       mystock = det2 != null ? det2.qtestock : (decimal?)0,
                       mycb2 = l1.barcode,
                       qtecommande = l1.qtecommande,
                       colorid = l1.coloridtaille,
                       tailleid = l1.taillelibelle,
                       ticketvente = det4 != null ? (decimal?)det4.qte : (decimal?)0,
                       familleid = l1.familleid,
                       ticketvente2 = det3 != null ? det3.qtestock : (decimal?)0,
                       siteticketvente2 = det3 != null ? det3.siteid : 0,
                       sousfamilleid = l1.sousfamilleid,
                       myqtetockvirtuel = det3 != null ? det3.stockvirtuel : (decimal?)0,
                       categoryid = l1.category4id,
                       stock3 = det5 != null ? (decimal?)det5.qtestock : (decimal?)0,
                       stockvirtuel3 = det5 != null ? (decimal?)det5.stockvirtuel : (decimal?)0,
                       stock1 = det5 != null && det5.siteid == shop.Myshopid  ? (decimal?)det5.qtestock : (decimal?)0,
                       stockv1 = det5 != null && det5.siteid == shop.Myshopid ? (decimal?)det5.stockvirtuel : (decimal?)0,
                       stock2 = det5 != null && det5.siteid == shop.Mystoreid ? (decimal?)det5.qtestock : (decimal?)0,
                       stockv2 = det5 != null && det5.siteid == shop.Mystoreid ? (decimal?)det5.stockvirtuel : (decimal?)0,
                       stockp3 =  (decimal?)0,
                        stockvp3 =  (decimal?)0,
                       silenda1 = detk != null ? (decimal?)detk.qte : (decimal?)0,
                       silenda2 = 0,
                       silenda3 = 0

                    }).ToList();

                    // Appends this site's rows to the collection started at the top.
                    DevExpress.Xpf.CodeView.Extensions.AddRange<dispatchingdata>(Listedets, ds1);
                }
                pb.UpdateProgress(30);
                pb.UpdateProgress(40);
                // Listedets is replaced by a new collection, limited to the filtered sites and
                // ordered by product ordree and then site order, so each product's sites sit
                // together.
                this.Listedets = new ObservableCollection<dispatchingdata>(Listedets.Where(x => sites.Where(y => issite ? distsiteid.Contains(y.siteid) : true).Select(y=>y.siteid).Contains(x.siteid)).OrderBy(x => x.ordree).ThenBy(x=>x.ordreesite));
                pb.UpdateProgress(50);
                pb.UpdateProgress(60);

                // The data source is set before InitializePivot runs.
                mygrid.DataSource =Listedets ;
                InitializePivot();
                pb.UpdateProgress(70);
                pb.UpdateProgress(80);
                pb.UpdateProgress(100);
              
            }
            catch (Exception ex)
            {
                // Only the message is shown. Listedets may already hold some rows, and the grid
                // keeps its previous source when the failure came before the binding.
                DXMessageBox.Show(ex.Message);
            }
            // Runs after both the success and the failure paths, since it sits outside the try.
            if(pb!=null)  pb.Close();
        }
    }
}
