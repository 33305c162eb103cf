/*
 * Loads the product rows for the "products to update" grid from the database, with no change
 * tracking. The user's family, subfamily, season, department, web-category and supplier selections
 * become optional filters. Tab 0 builds one row per product with summed web stock and a sale price
 * from the current promotion. Tab 2 builds one row per size/colour variation. Results go into
 * ListProduitsToUpdate or ListproduitctviewsToUpdate, and a property-change notification refreshes
 * the bound grid, while a progress dialog is shown for the duration.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.EntityFrameworkCore;
using Galvalia.Model;
using DevExpress.Xpf.Core;
using System.Net.Http;
using System.Net.Http.Headers;
using DevExpress.Xpf.Grid;
using System.Net.Http.Json;
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for produitstoupdateView.xaml
    /// </summary>
    public partial class produitstoupdateView : UserControl, INotifyPropertyChanged
    {

        /// <summary>
        /// Runs the whole load synchronously on the calling thread; the obj argument is not read.
        /// Any exception is shown to the user in a message box instead of being rethrown.
        /// </summary>
        private void Afficher(object obj)
        {
            try
            {

                // A new dialog is assigned to the shared pb field on each call, so the final
                // pb?.Close at the end of the method acts on this call's dialog.
                pb = new ProgressDialog();
                pb.SetProgressProprity(1, 100);
                
                pb.Show();
                pb.UpdateProgress(10);

                // One id list per filter dimension, filled from the current multi-select
                // selections; distsiteId is not filled here.
                List<int> distfamilleid = new List<int>();
                List<int> distsousfamilleid = new List<int>();
                List<int> distsaisons = new List<int>();
                List<int> distrayons = new List<int>();
                List<int> distsiteId = new List<int>();
                List<int> distcategoriewebid = new List<int>();
                // The product list is reset before querying, so it stays empty when no branch
                // below assigns it.
                ListProduitsToUpdate = new List<vproduitsweb>();

                // Each filter flag starts true and is turned off further down when its selection
                // does not narrow the result.
                bool isfamille = true;

                if (Selectedfamilles is not null)
                {
                    foreach (Galvalia.Model.famille row in Selectedfamilles)
                    {
                        distfamilleid.Add(row.familleid);
                    }
                }

                bool issousfamille = true;
                if (Selectedsousfamilles is not null)
                {
                    foreach (Galvalia.Model.sousfamille row in Selectedsousfamilles)
                    {
                        distsousfamilleid.Add(row.sousfamilleid);
                    }
                }

                bool issaison = true;
                if (Selectedsaisons is not null)
                {
                    foreach (Galvalia.Model.category4 row in Selectedsaisons)
                    {
                        distsaisons.Add(row.category4id);
                    }
                }

                bool israyon = true;
                if (Selectedrayons is not null)
                {
                    foreach (Galvalia.Model.category row in Selectedrayons)
                    {
                        distrayons.Add(row.categoryid);
                    }
                }

                bool iscategorieweb = true;
                if (Selectedcategorywebs is not null)
                {
                    foreach (Galvalia.Model.categorieweb row in Selectedcategorywebs)
                    {
                        distcategoriewebid.Add(row.categoriewebid);
                    }
                }


                // A supplier filter applies only for a positive supplier id; zero or a negative
                // value means all suppliers.
                bool isfournisseur = false;
                if (Myfournisseurid > 0)
                {
                    isfournisseur = true;
                }


                // Selecting nothing and selecting every entry both disable the filter, so the
                // query skips a needless Contains test. For example, with 5 familles and all 5
                // selected, the count check sets isfamille to false.
                if (distfamilleid.Count == 0 || distfamilleid.Count == familles.Count)
                {
                    isfamille = false;
                }
                if (distsousfamilleid.Count == 0 || distsousfamilleid.Count == sousfamilles.Count)
                {
                    issousfamille = false;
                }
                if (distsaisons.Count == 0 || distsaisons.Count == saisons.Count)
                {
                    issaison = false;
                }
                if (distrayons.Count == 0 || distrayons.Count == rayons.Count)
                {
                    israyon = false;
                }
                // The site clause in the queries below only restricts rows when isstock is true;
                // distinctsiteid holds the ids of sites flagged isstockweb for that clause.
                bool isstock = false;
                var distinctsiteid = mycontext.sites.Where(x => x.isstockweb).Select(x => x.siteid).Distinct().ToList();
                if (distcategoriewebid.Count == 0 || distcategoriewebid.Count == categoriewebs.Count)
                {
                    iscategorieweb = false;
                }

                // Progress values are fixed milestones (10, 20, 30) rather than a measure of work
                // done.
                pb.UpdateProgress(20);

                // Rows are loaded only for type 0 or 4; for any other type both result lists keep
                // their previous or reset contents.
                if(selectedType.typeid == 0 || selectedType.typeid == 4)
                {
                    
                    // Tab 0 gives product-level rows, limited to product type 1 with at least one
                    // web link: a web category, a web id, or the web-sale flag. Each disabled
                    // filter flag turns its clause into true, so it passes every row. Stock above
                    // the configured web minimum is kept and anything below is floored at 0, e.g.
                    // qtestock 7 with minstockweb 2 gives 5, and qtestock 1 gives 0. Rows are then
                    // grouped by produitid, qtestockweb sums the reduced stock of all rows of the
                    // product, and the other fields come from the group's first row.
                    if (SelectedIndex == 0)
                    {

                        var uq = mycontext.vproduitswebs.AsNoTracking().Where(x => x.typeproduitid == 1
                    && (x.categoriewebid > 0 || x.webid > 0 || x.isventeweb) && (isstock == false ? true : (distinctsiteid.Contains((int)x.siteid) || x.siteid == null))
                           && (isfournisseur == false ? true : x.fournisseurid == Myfournisseurid)
                           && (iscategorieweb == false ? true : (x.categoriewebid != null && distcategoriewebid.Contains((int)x.categoriewebid)))
                           && (issaison == false ? true : (x.category4id != null && distsaisons.Contains((int)x.category4id)))
                           && (israyon == false ? true : (x.categoryid != null && distrayons.Contains((int)x.categoryid)))
                           && (isfamille == false ? true : distfamilleid.Contains(x.familleid)) && (issousfamille == false ? true : distsousfamilleid.Contains(x.sousfamilleid)))
                            .Select(x => new vproduitsweb
                            {
                                produitid = x.produitid,
                                produitlibelle = x.produitlibelle,
                                produitcode = x.produitcode,
                                reference = x.reference,
                                categoryid = x.categoryid,
                                typeproduitid = x.typeproduitid,
                                familleid = x.familleid,
                                sousfamilleid = x.sousfamilleid,
                                ttc_vente = x.ttc_vente,
                                fournisseurid = x.fournisseurid,
                                qtestock = x.qtestock > mydbinit.minstockweb ? x.qtestock - mydbinit.minstockweb : 0,
                                categorylibelle = x.categorylibelle,
                                famillelibelle = x.famillelibelle,
                                sousfamillelibelle = x.sousfamillelibelle,
                                fournisseur = x.fournisseur,
                                webid = x.webid,
                                categoriewebid = x.categoriewebid,
                                categorieweblibelle = x.categorieweblibelle,
                                souscategorieweb = x.souscategorieweb,
                                isstock = x.isstock,
                            }).GroupBy(v => new { v.produitid }).Select(x => new vproduitsweb
                            {

                                produitid = x.Key.produitid,
                                produitlibelle = x.FirstOrDefault().produitlibelle,
                                produitcode = x.FirstOrDefault().produitcode,
                                reference = x.FirstOrDefault().reference,
                                categoryid = x.FirstOrDefault().categoryid,
                                categorylibelle = x.FirstOrDefault().categorylibelle,
                                famillelibelle = x.FirstOrDefault().famillelibelle,
                                sousfamillelibelle = x.FirstOrDefault().sousfamillelibelle,
                                fournisseur = x.FirstOrDefault().fournisseur,
                                typeproduitid = x.FirstOrDefault().typeproduitid,
                                familleid = x.FirstOrDefault().familleid,
                                sousfamilleid = x.FirstOrDefault().sousfamilleid,
                                ttc_vente = x.FirstOrDefault().ttc_vente,
                                fournisseurid = x.FirstOrDefault().fournisseurid,
                                qtestockweb = x.Sum(j => (decimal)j.qtestock),
                                webid = x.FirstOrDefault().webid,
                                categoriewebid = x.FirstOrDefault().categoriewebid,
                                categorieweblibelle = x.FirstOrDefault().categorieweblibelle,
                                souscategorieweb = x.FirstOrDefault().souscategorieweb,
                                isstock = x.FirstOrDefault().isstock,
                                IsProduitWeb = x.FirstOrDefault().webid > 0,
                                prixsolde = x.FirstOrDefault().ttc_vente,
                                remiseduau = 0

                            }).ToList();
                        //------------------------------------prix solde------------------
                        var promo = mycontext.codesoldepromos.AsNoTracking().Where(x => x.isactif == true && x.datefin >= DateTime.Now.Date).OrderByDescending(x => x.datefin).FirstOrDefault();
                        // The promotion used is the active one whose end date is today or later,
                        // and the one ending last wins when several qualify; remises stays null
                        // when there is none.
                        List<detcodesoldepromo> remises = null;
                        DateTime d = DateTime.Now;
                        int Mycodepromoid = 0;

                        // Tier 1 is the default when there is no promotion; Palieractif picks the
                        // tier for the current time when there is one.
                        int categoryremise = 1;
                        if (promo is not null)
                        {
                            var distproddid = uq.Select(x => x.produitid).ToList();
                            Mycodepromoid = promo.codesoldepromoid;
                            // Only discount lines for products already in uq are fetched, so the
                            // loop below never looks up products outside the result.
                            remises = detcodesoldepromo.GetdetInfo(mycontext.detcodesoldepromos.AsNoTracking().Where(x => x.codesoldepromoid == Mycodepromoid && distproddid.Any(vv => vv == x.produitid))).ToList();

                            categoryremise = promo.Palieractif(d);
                        }

                        // Discounts are applied only when a promotion was found; otherwise every
                        // row keeps prixsolde equal to ttc_vente and remiseduau 0 from the
                        // projection.
                        if (Mycodepromoid > 0)
                        {
                            var distproid = remises.Select(x => x.produitid).ToList();
                            foreach (var rowsolde in remises)
                            {
                                decimal rem = 0;
                                // The tier chooses which of the five discount percentages applies;
                                // a tier outside 1–5 leaves rem at 0.
                                switch (categoryremise)
                                {
                                    case 1: rem = rowsolde.remise; break;
                                    case 2: rem = rowsolde.remise2; break;
                                    case 3: rem = rowsolde.remise3; break;
                                    case 4: rem = rowsolde.remise4; break;
                                    case 5: rem = rowsolde.remise5; break;
                                }

                                // This is a linear search of the in-memory list for each discount
                                // line; products without a discount line keep the defaults set by
                                // the projection.
                                var produit = uq.Where(x => x.produitid == rowsolde.produitid).FirstOrDefault();
                                if (produit is not null)
                                {
                                    produit.remiseduau = rem;
                                    // The discount is a percentage of the price, rounded to 3
                                    // decimals, e.g. ttc_vente 50 with rem 20 gives 50 × 0.8 =
                                    // 40.000. A zero discount keeps the rounded price.
                                    produit.prixsolde = rem > 0 ? Math.Round((produit.ttc_vente * (1 - (rem / 100))), 3) : Math.Round(produit.ttc_vente, 3);

                                }

                            }
                        }
                        ListProduitsToUpdate = uq;

                        // The notification is needed because the list field was replaced, so the
                        // grid binding rebinds to the new list.
                        RaisePropertyChanged("ListProduitsToUpdate");

                    }
                    else if (SelectedIndex == 2)
                    {
                        // Tab 2 gives one row per variation: only variations already linked to the
                        // web (variationwebid > 0) and to a web category are kept. It uses the
                        // same optional filters and the same stock floor as tab 0, but does not
                        // group rows or apply any promotion pricing.
                        var uq = mycontext.vproduit2stockswebs.AsNoTracking().Where(x => x.variationwebid > 0 && x.categoriewebid > 0 && (isstock == false ? true : (distinctsiteid.Contains((int)x.siteid) || x.siteid == null))
                        && (isfournisseur == false ? true : x.fournisseurid == Myfournisseurid)
                           && (iscategorieweb == false ? true : (x.categoriewebid != null && distcategoriewebid.Contains((int)x.categoriewebid)))
                           && (issaison == false ? true : (x.category4id != null && distsaisons.Contains((int)x.category4id)))
                           && (israyon == false ? true : (x.categoryid != null && distrayons.Contains((int)x.categoryid)))
                           && (isfamille == false ? true : distfamilleid.Contains(x.familleid)) && (issousfamille == false ? true : distsousfamilleid.Contains(x.sousfamilleid))).Select(x => new vproduit2stocksweb
                           {
                               produitid = x.produitid,
                               produit2id = x.produit2id,
                               produitlibelle = x.produitlibelle,
                               taillelibelle = x.taillelibelle,
                               couleurlibelle = x.couleurlibelle,
                               produitcode = x.produitcode,
                               reference = x.reference,
                               categoryid = x.categoryid,
                               familleid = x.familleid,
                               sousfamilleid = x.sousfamilleid,
                               ttc_vente = x.ttc_vente,
                               fournisseurid = x.fournisseurid,
                               qtestock = x.qtestock > mydbinit.minstockweb ? x.qtestock - mydbinit.minstockweb : 0,
                               categorylibelle = x.categorylibelle,
                               famillelibelle = x.famillelibelle,
                               sousfamillelibelle = x.sousfamillelibelle,
                               fournisseur = x.fournisseur,
                               productwebid = x.productwebid,
                               variationwebid = x.variationwebid,
                               categoriewebid = x.categoriewebid,
                               categorieweblibelle = x.categorieweblibelle,
                               souscategorieweb = x.souscategorieweb,
                               isstock = x.isstock,

                           });
                        // ToList runs the query here, so the grid receives materialised rows
                        // rather than a live query.
                        ListproduitctviewsToUpdate= uq.ToList();
                        RaisePropertyChanged("ListproduitctviewsToUpdate");
                    }


                }

                

                // The dialog is closed inside the try on success; the close after the catch covers
                // the error path, where this line is skipped.
                pb.UpdateProgress(30);
                pb.Close();

            }
            catch (Exception ss)
            {

                // Only the message is shown, so the stack trace and any inner exception details
                // are not displayed.
                DXMessageBox.Show(ss.Message);
            }

            // The null-conditional guards against an exception thrown before pb was assigned.
            pb?.Close();

        }

    }
}
