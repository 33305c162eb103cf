/*
 * Builds the sales-summary lists that this view shows. Each method returns a List<synthesevente>
 * of grouped rows, followed by appended total rows. The rows come from one of three sources: the
 * in-memory detcticketviewviews, getjournalproduit movements joined to product and variant
 * listings, or statdetcticketview rows. Each method shapes its data with LINQ grouping, passes the
 * query through w.requette to get a list, then appends a row from CreateGame built from a total
 * quantity and a total net TTC. All but synthesepermagasin_items then append a CreateGame2 row
 * built from a second aggregated sequence. Most pourcentage values divide a row's net TTC by the
 * net TTC of all detcticketviewviews rows, and give 0 when that total is 0.
 */
using Galvalia.Model;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Markup;
namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour syntheseventeView.xaml
    /// </summary>
    public partial class syntheseventeView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Works entirely on detcticketviewviews in memory. It returns one row per indicateur2id,
        /// then the CreateGame grand total, then a CreateGame2 row built from per-indicateurid
        /// totals. Only rows with a non-zero qte feed the grouped rows, but the grand total sums
        /// every detcticketviewviews row. A zero-quantity row therefore adds nothing to qte, yet
        /// its totalttcnet still counts.
        /// </summary>
        public List<synthesevente> synthesepermagasin1_items()
        {

            // Works in two passes. First it keeps the indicateur2id groups whose quantity sum is
            // positive, splits each by produitid and keeps only products whose own sum is
            // positive. It then regroups the surviving product rows by indicateur2id. Because the
            // product sums add up to the group sum, a positive group always has at least one
            // positive product, so every kept group yields a row. That row's totals cover only the
            // positive products: product A (qte 3, net 30) and product B (qte -1, net -10) pass as
            // a group (sum 2), but the row reports qte 3 and net 30.
            var query1 = from s in detcticketviewviews.Where(x => x.qte != 0).GroupBy(a => a.indicateur2id).Where(x => x.Sum(a => a.qte) > 0)

                         from i in s.GroupBy(a => a.produitid).Where(x => x.Sum(a => a.qte) > 0).Select(
                                 a => new synthesevente()
                                 {
                                     produitid = a.Key,
                                     indicateur2id = s.Key,
                                     indicateur2libelle = a.FirstOrDefault().indicateur2libelle,
                                     produit2id = a.FirstOrDefault().produit2id,
                                     sitelibelle = a.FirstOrDefault().sitelibelle,
                                     siteid = a.FirstOrDefault().siteid,
                                     fournisseurlibelle = a.FirstOrDefault().fournisseurlibelle,
                                     fournisseurid = a.FirstOrDefault().fournisseurid,
                                     famillelibelle = a.FirstOrDefault().famillelibelle,
                                     familleid = a.FirstOrDefault().familleid,
                                     sousfamillelibelle = a.FirstOrDefault().sousfamillelibelle,
                                     sousfamilleid = a.FirstOrDefault().sousfamilleid,
                                     categorylibelle = a.FirstOrDefault().categorylibelle,
                                     categoryid = a.FirstOrDefault().categoryid,
                                     category4libelle = a.FirstOrDefault().category4libelle,
                                     category4id = a.FirstOrDefault().category4id,
                                     produitlibelle = a.FirstOrDefault().produitlibelle,
                                     code = a.FirstOrDefault().code,
                                     couleurid = (int)a.FirstOrDefault().couleurid,
                                     tailleid = (int)a.FirstOrDefault().tailleid,
                                     couleurlibelle = a.FirstOrDefault().couleurlibelle,
                                     taillelibelle = a.FirstOrDefault().taillelibelle,
                                     reference = a.FirstOrDefault().reference,
                                     barcode2 = a.FirstOrDefault().barcode2,
                                     qte = a.Sum(a => a.qte),
                                     totalttc = a.Sum(a => a.totalttc),
                                     totalttcnet = a.Sum(a => a.totalttcnet),
                                     totalhtnet = a.Sum(a => a.totalhtnet),
                                     pourcentage = (s.Sum(a => a.totalttcnet) == 0 ? 0 : a.Sum(a => a.totalttcnet) / s.Sum(a => a.totalttcnet) * 100)

                                 })
                         group i by new { i.indicateur2id } into g
                         select new synthesevente()
                         {
                             // Summary rows carry only the indicateur2id, its label and the sums;
                             // every other identifier is 0 and every other text field is empty.
                             // pourcentage divides the row's net TTC by the net TTC of all
                             // detcticketviewviews rows, zero-quantity ones included. Net 30 over
                             // a total of 120 gives 25, and a total of 0 gives 0 instead of a
                             // division. The denominator is summed again for each summary row.
                             produitid = 0,
                             produit2id = 0,
                             indicateur2id = g.Key.indicateur2id,
                             remise = 0,
                             indicateurid = 0,
                             indicateurlibelle = "",
                             indicateur2libelle = g.FirstOrDefault().indicateur2libelle,
                             fournisseurid = 0,
                             famillelibelle = "",
                             categoryid = 0,
                             category4id = 0,
                             sousfamilleid = 0,
                             familleid = 0,
                             sousfamillelibelle = "",
                             fournisseurlibelle = "",
                             categorylibelle = "",
                             category4libelle = "",
                             produitlibelle = "",
                             code = "",
                             siteid = 0,
                             sitelibelle = "",
                             reference = "",
                             barcode2 = "",
                             qte = g.Sum(x => x.qte),
                             prixttc = 0,
                             totalttc = g.Sum(x => x.totalttc),
                             totalttcnet = g.Sum(x => x.totalttcnet),
                             totalhtnet = g.Sum(x => x.totalhtnet),
                             pourcentage = (detcticketviewviews.Sum(a => a.totalttcnet) == 0 ? 0 : g.Sum(x => x.totalttcnet) / detcticketviewviews.Sum(a => a.totalttcnet) * 100)

                         };


            // requette turns query1 into the returned list. The two total rows are added to that
            // list afterwards, so they follow the summary rows.
            var itemrefseller = w.requette(query1);
            // Builds per-indicateurid totals over the non-zero rows. The second grouping uses the
            // same key, so each group wraps one already-summed row and g.Sum returns that row's
            // values unchanged. The label comes from App.indicateur and is empty when no entry
            // matches. totalttc, totalttcnet and totalhtnet all receive the net TTC sum, and
            // pourcentage stays 0.
            var synthese3 = from s in detcticketviewviews.Where(x => x.qte != 0).GroupBy(a => a.indicateurid).Select(x => new
            {
                indicateurid = x.Key,
                totalttcnet = x.Sum(a => a.totalttcnet),
                qte = x.Sum(a => a.qte)
            })
                            group s by new { s.indicateurid } into g
                            select new synthesevente()
                            {
                                produitid = 0,
                                produit2id = 0,
                                indicateurid = g.Key.indicateurid,
                                remise = 0,
                                indicateur2id = 0,
                                indicateurlibelle = App.indicateur.Where(x => x.indicateurid == g.Key.indicateurid).Select(x => x.libelle).FirstOrDefault() ?? "",
                                indicateur2libelle = "",
                                fournisseurid = 0,
                                famillelibelle = "",
                                categoryid = 0,
                                category4id = 0,
                                sousfamilleid = 0,
                                familleid = 0,
                                sousfamillelibelle = "",
                                fournisseurlibelle = "",
                                categorylibelle = "",
                                category4libelle = "",
                                produitlibelle = "",
                                code = "",
                                siteid = 0,
                                sitelibelle = "",
                                reference = "",
                                barcode2 = "",
                                qte = g.Sum(x => x.qte),
                                prixttc = 0,
                                totalttc = g.Sum(x => x.totalttcnet),
                                totalttcnet = g.Sum(x => x.totalttcnet),
                                totalhtnet = g.Sum(x => x.totalttcnet),
                                pourcentage = 0
                            };
            // The grand total takes qte and totalttcnet over the whole detcticketviewviews
            // collection, with no qte filter, so it can include amounts that appear in no summary
            // row above.
            itemrefseller.Add((synthesevente)CreateGame(detcticketviewviews.Sum(x => x.qte), detcticketviewviews.Sum(x => x.totalttcnet)));
            // synthese3 is deferred and is only evaluated when requette receives it here. Totals
            // whose indicateurid is 0 are dropped before CreateGame2, although their rows still
            // count in the grand total on the previous line.
            itemrefseller.Add((synthesevente)CreateGame2(w.requette(synthese3).Where(x => x.indicateurid != 0)));
            return itemrefseller;
        }
        /// <summary>
        /// Produces the same indicateur2id summary as synthesepermagasin1_items, but from
        /// getjournalproduit movements enriched with produitsview and produitctview data instead of
        /// detcticketviewviews. The result holds the summary rows, then a CreateGame total over the
        /// non-zero movement rows, then a CreateGame2 row built from every non-zero movement row
        /// converted by CreateGame4. No pourcentage is set in this method.
        /// </summary>
        public List<synthesevente> synthesepermagasin2_items()
        {

            // Movements are kept when vproduitid is not 0, qtes minus qtee is not 0 and mvtype is
            // not DTX. They are then matched by vproduitid to produitsview on produitid and to
            // produitctview on produit2id. Both are left joins. A movement with no produitsview
            // match gets a blank produitsview, so l0 is never null and its fields take their
            // defaults. A missing produitctview match leaves l2 null, which the fields below
            // handle. The requette calls run once, when query4 is built; query4 itself stays
            // deferred and re-runs the joins at each of its uses below.
            var query4 = from vente in w.requette(w.context.getjournalproduit.Where(x => x.vproduitid != 0 && x.qtes - x.qtee != 0 && x.mvtype != "DTX")
                                                           .Select(x => new getjournalproduit() { ttc_achat = x.ttc_achat, ht_achat = x.ht_achat, ttc_vente = x.ttc_vente, ht_vente = x.ht_vente, mvtype = x.mvtype, barcode2 = x.barcode2, reference = x.reference, vproduitid = x.vproduitid, fournisseurid = x.fournisseurid, fournisseur = x.fournisseur, famillelibelle = x.famillelibelle, sousfamillelibelle = x.sousfamillelibelle, categorylibelle = x.categorylibelle, category4libelle = x.category4libelle, category2libelle = x.category2libelle, category3libelle = x.category3libelle, produitlibelle = x.produitlibelle, barcode = x.barcode, produitcode = x.produitcode, vsiteid = x.vsiteid, vsitelibelle = x.vsitelibelle, vqtesortie = x.vqtesortie, vqteentree = x.vqteentree, vtotalttc = x.vtotalttc, vtotalttcnet = x.vtotalttcnet, vtotalhtnet = x.vtotalhtnet, vtotalht = x.vtotalht })
                        )
                         join det1 in w.requette(w.context.produitsview
                                                              .Select(x => new produitsview() { produitid = x.produitid, iscomposite1 = x.iscomposite1, fournisseur = x.fournisseur, famillelibelle = x.famillelibelle, sousfamillelibelle = x.sousfamillelibelle, categorylibelle = x.categorylibelle, category4libelle = x.category4libelle, category2libelle = x.category2libelle, category3libelle = x.category3libelle, produitlibelle = x.produitlibelle, reference = x.reference, produitcode = x.produitcode, barcode2 = x.barcode2, ht_achat = x.ht_achat, ttc_achat = x.ttc_achat, ht_vente = x.ht_vente, ttc_vente = x.ttc_vente, indicateur2id = x.indicateur2id }))
                                                              on vente.vproduitid equals det1.produitid into s1
                         from l0 in s1.DefaultIfEmpty(new produitsview())
                         join det2 in w.requette(w.context.produitctview
                                                              .Select(x => new produitctview() { produit2id = x.produit2id, siteid = x.siteid, sitelibelle = x.sitelibelle, produitlibelle = x.produitlibelle, produitid = x.produitid, couleurid = x.couleurid, tailleid = x.tailleid, couleurlibelle = x.couleurlibelle, taillelibelle = x.taillelibelle, barcode2 = x.barcode2 }))
                                                              on vente.vproduitid equals det2.produit2id into s2
                         from l2 in s2.DefaultIfEmpty()
                         select new synthesevente()
                         {
                             // qte is vqtesortie minus vqteentree: 5 and 2 give 3. The filter
                             // above tested qtes and qtee, which are different fields, so a kept
                             // movement can still produce qte 0; the later qte != 0 filters remove
                             // such rows. When there is no produitctview match, produit2id,
                             // couleurid and tailleid become 0, the colour and size labels become
                             // empty, and barcode2 falls back to the produitsview barcode2.
                             produitid = l0.produitid,
                             indicateur2id = l0.indicateur2id,
                             produit2id = l2 != null ? l2.produit2id : 0,
                             siteid = vente.vsiteid,
                             sitelibelle = vente.vsitelibelle,
                             fournisseurlibelle = l0.fournisseur,
                             famillelibelle = l0.famillelibelle,
                             sousfamillelibelle = l0.sousfamillelibelle,
                             categorylibelle = l0.categorylibelle,
                             category4libelle = l0.category4libelle,
                             category2libelle = l0.category2libelle,
                             category3libelle = l0.category3libelle,
                             produitlibelle = l0.produitlibelle,
                             couleurid = (int)(l2 != null ? l2.couleurid : 0),
                             tailleid = (int)(l2 != null ? l2.tailleid : 0),
                             couleurlibelle = l2 != null ? l2.couleurlibelle : "",
                             taillelibelle = l2 != null ? l2.taillelibelle : "",
                             reference = l0.reference,
                             code = l0.produitcode,
                             barcode2 = l2 != null ? l2.barcode2 : l0.barcode2,
                             paht = l0.ht_achat,
                             pattc = l0.ttc_achat,
                             pvht = l0.ht_vente,
                             pvttc = l0.ttc_vente,
                             qte = vente.vqtesortie - vente.vqteentree,
                             totalttc = vente.vtotalttc,
                             totalht = vente.vtotalht,
                             totalttcnet = vente.vtotalttcnet,
                             totalhtnet = vente.vtotalhtnet,
                         };
            // Applies the same two-level filter as query1: indicateur2id groups with a positive
            // quantity sum, then only their products with a positive sum, regrouped into one row
            // per indicateur2id. The price fields paht, pattc, pvht and pvttc are copied from each
            // product's first movement, but the summary row sets them to 0. totalht is summed
            // alongside the other totals.
            var query5 = from s in query4.Where(x => x.qte != 0).GroupBy(a => a.indicateur2id).Where(x => x.Sum(a => a.qte) > 0)

                         from i in s.GroupBy(a => a.produitid).Where(x => x.Sum(a => a.qte) > 0).Select(
                                 a => new synthesevente()
                                 {
                                     produitid = a.Key,
                                     indicateur2id = s.Key,
                                     indicateur2libelle = a.FirstOrDefault().indicateur2libelle,
                                     produit2id = a.FirstOrDefault().produit2id,
                                     siteid = a.FirstOrDefault().siteid,
                                     sitelibelle = a.FirstOrDefault().sitelibelle,
                                     fournisseurlibelle = a.FirstOrDefault().fournisseurlibelle,
                                     famillelibelle = a.FirstOrDefault().famillelibelle,
                                     sousfamillelibelle = a.FirstOrDefault().sousfamillelibelle,
                                     categorylibelle = a.FirstOrDefault().categorylibelle,
                                     category4libelle = a.FirstOrDefault().category4libelle,
                                     category2libelle = a.FirstOrDefault().category2libelle,
                                     category3libelle = a.FirstOrDefault().category3libelle,
                                     produitlibelle = a.FirstOrDefault().produitlibelle,
                                     code = a.FirstOrDefault().code,
                                     couleurid = a.FirstOrDefault().couleurid,
                                     tailleid = a.FirstOrDefault().tailleid,
                                     couleurlibelle = a.FirstOrDefault().couleurlibelle,
                                     taillelibelle = a.FirstOrDefault().taillelibelle,
                                     reference = a.FirstOrDefault().reference,
                                     barcode2 = a.FirstOrDefault().barcode2,
                                     paht = a.FirstOrDefault().paht,
                                     pattc = a.FirstOrDefault().pattc,
                                     pvht = a.FirstOrDefault().pvht,
                                     pvttc = a.FirstOrDefault().pvttc,
                                     qte = a.Sum(a => a.qte),
                                     totalttc = a.Sum(a => a.totalttc),
                                     totalttcnet = a.Sum(a => a.totalttcnet),
                                     totalhtnet = a.Sum(a => a.totalhtnet),
                                     totalht = a.Sum(a => a.totalht),

                                 })
                         group i by new { i.indicateur2id } into g
                         select new synthesevente()
                         {
                             // The summary row keeps the indicateur2id, a label taken from the
                             // first product row and the five sums; all other ids and prices are 0
                             // and all other text fields are empty. As in query1, a product whose
                             // net quantity is zero or negative adds nothing to these sums.
                             produitid = 0,
                             produit2id = 0,
                             indicateur2id = g.Key.indicateur2id,
                             remise = 0,
                             indicateurid = 0,
                             indicateurlibelle = "",
                             indicateur2libelle = g.FirstOrDefault().indicateur2libelle,
                             fournisseurid = 0,
                             famillelibelle = "",
                             categoryid = 0,
                             category4id = 0,
                             sousfamilleid = 0,
                             familleid = 0,
                             sousfamillelibelle = "",
                             fournisseurlibelle = "",
                             categorylibelle = "",
                             category4libelle = "",
                             category2libelle = "",
                             category3libelle = "",
                             produitlibelle = "",
                             code = "",
                             siteid = 0,
                             sitelibelle = "",
                             reference = "",
                             barcode2 = "",
                             qte = g.Sum(x => x.qte),
                             prixttc = 0,
                             totalttc = g.Sum(x => x.totalttc),
                             totalttcnet = g.Sum(x => x.totalttcnet),
                             totalhtnet = g.Sum(x => x.totalhtnet),
                             totalht = g.Sum(x => x.totalht),
                             paht = 0,
                             pattc = 0,
                             pvht = 0,
                             pvttc = 0,
                         };


            // requette turns query5 into the list that is returned. synthese2 works per movement
            // rather than per product: it takes every non-zero row of query4, and ToList
            // materialises the joined rows before each is converted by CreateGame4 and cast.
            var synthese1 = w.requette(query5);
            var synthese2 = w.requette(query4.Where(x => x.qte != 0).ToList().Select(x => (synthesevente)CreateGame4(x)));
            // The grand total enumerates query4 twice, once per Sum, over the same non-zero rows
            // that were given to CreateGame4. It is not taken from the positive-only summary rows,
            // so a product with net qte -1 lowers this total while appearing in no summary row.
            synthese1.Add((synthesevente)CreateGame(query4.Where(x => x.qte != 0).Sum(x => x.qte), query4.Where(x => x.qte != 0).Sum(x => x.totalttcnet)));
            synthese1.Add((synthesevente)CreateGame2(synthese2));
            return synthese1;
        }
        /// <summary>
        /// Returns one row per pair of produitid and siteid from statdetcticketview, then the
        /// CreateGame grand total from detcticketviewviews, then a CreateGame2 row built from
        /// per-site rows computed the same way. Each product row's label, code and both indicateur
        /// ids come from four separate produitsview lookups through requette, each taking the first
        /// match. The shares are computed against detcticketviewviews, which is a different source
        /// from statdetcticketview, so they need not add up to 100.
        /// </summary>
        public List<synthesevente> synthesepermagasin3_items()
        {
            // Amounts are split by sign through their text form. A totalttc whose string contains
            // a minus goes to qte2 and totalttc2; any other amount, zero included, goes to qte1
            // and totalttc1. For rows with totalttc 50, 30 and -20 and qte 1, 1 and -1, the result
            // is qte 1, qte1 2, qte2 -1, prixttc 60 (the sum of all amounts), totalttc and
            // totalttc1 80, and totalttc2 -20. The date is reduced to its Date part in the
            // projection.
            var itemrefseller = w.requette(w.context.statdetcticketview
                                .Where(x => x.qte != 0)
                                .Select(x => new statdetcticketview() { siteid = x.siteid, sitelibelle = x.sitelibelle, qte = x.qte, totalttc = x.totalttc, totalttcnet = x.totalttcnet, date = x.date.Date, employeeid = x.employeeid, couleurid = x.couleurid, tailleid = x.tailleid, produitid = x.produitid, categoryid = x.categoryid, category4id = x.category4id, sousfamilleid = x.sousfamilleid, familleid = x.familleid, fournisseurid = x.fournisseurid, produit2id = x.produit2id, couleurlibelle = x.couleurlibelle, taillelibelle = x.taillelibelle, reference = x.reference, barcode2 = x.barcode2, remise = x.remise, r = x.r, famillelibelle = x.famillelibelle, sousfamillelibelle = x.sousfamillelibelle, categorylibelle = x.categorylibelle, category4libelle = x.category4libelle, fournisseurlibelle = x.fournisseurlibelle, code = x.code })
            .GroupBy(x => new { x.produitid, x.siteid })
              .Select(g => new synthesevente()
              {
                  produitlibelle = w.requette(w.context.produitsview.Where(x => x.produitid == g.Key.produitid)).FirstOrDefault().produitlibelle,
                  produitcode = w.requette(w.context.produitsview.Where(x => x.produitid == g.Key.produitid)).FirstOrDefault().produitcode,
                  qte = g.Sum(x => x.qte),
                  qte1 = g.Where(x => !x.totalttc.ToString().Contains("-")).Sum(x => x.qte),
                  qte2 = g.Where(x => x.totalttc.ToString().Contains("-")).Sum(x => x.qte),
                  prixttc = g.Sum(x => x.totalttc),
                  totalttc = g.Where(x => !x.totalttc.ToString().Contains("-")).Sum(x => x.totalttc),
                  totalttc1 = g.Where(x => !x.totalttc.ToString().Contains("-")).Sum(x => x.totalttc),
                  totalttc2 = g.Where(x => x.totalttc.ToString().Contains("-")).Sum(x => x.totalttc),
                  totalttcnet = g.Sum(x => x.totalttcnet),
                  remise = g.Sum(a => a.remise),
                  r = g.Sum(a => a.r),
                  indicateur2id = w.requette(w.context.produitsview.Where(x => x.produitid == g.Key.produitid)).FirstOrDefault().indicateur2id,
                  indicateurid = w.requette(w.context.produitsview.Where(x => x.produitid == g.Key.produitid)).FirstOrDefault().indicateurid,
                  produitid = g.Key.produitid,
                  produit2id = g.FirstOrDefault().produit2id,
                  siteid = g.Key.siteid,
                  sitelibelle = g.FirstOrDefault().sitelibelle,
                  famillelibelle = g.FirstOrDefault().famillelibelle,
                  sousfamillelibelle = g.FirstOrDefault().sousfamillelibelle,
                  categorylibelle = g.FirstOrDefault().categorylibelle,
                  category4libelle = g.FirstOrDefault().category4libelle,
                  fournisseurlibelle = g.FirstOrDefault().fournisseurlibelle,
                  code = g.FirstOrDefault().code,
                  pourcentage = (detcticketviewviews.Sum(a => a.totalttcnet) == 0 ? 0 : g.Sum(x => x.totalttcnet) / detcticketviewviews.Sum(a => a.totalttcnet) * 100)
              }
                )
            );
            // The grand total again comes from detcticketviewviews, not from the
            // statdetcticketview rows grouped above.
            itemrefseller.Add((synthesevente)CreateGame(detcticketviewviews.Sum(x => x.qte), detcticketviewviews.Sum(x => x.totalttcnet)));
            // The per-site rows use the same sign split and percentage as the product rows, with
            // siteid as the only key. This per-site list, not the product rows, is what
            // CreateGame2 receives.
            itemrefseller.Add((synthesevente)CreateGame2(w.requette(w.context.statdetcticketview
                   .Where(x => x.qte != 0)
                        .Select(x => new statdetcticketview() { siteid = x.siteid, sitelibelle = x.sitelibelle, qte = x.qte, totalttc = x.totalttc, totalttcnet = x.totalttcnet, date = x.date.Date, employeeid = x.employeeid, couleurid = x.couleurid, tailleid = x.tailleid, produitid = x.produitid, categoryid = x.categoryid, category4id = x.category4id, sousfamilleid = x.sousfamilleid, familleid = x.familleid, fournisseurid = x.fournisseurid, produit2id = x.produit2id, couleurlibelle = x.couleurlibelle, taillelibelle = x.taillelibelle, reference = x.reference, barcode2 = x.barcode2, remise = x.remise, r = x.r })
           .GroupBy(x => new { x.siteid })
             .Select(g => new synthesevente()
             {
                 qte = g.Sum(x => x.qte),
                 qte1 = g.Where(x => !x.totalttc.ToString().Contains("-")).Sum(x => x.qte),
                 qte2 = g.Where(x => x.totalttc.ToString().Contains("-")).Sum(x => x.qte),
                 prixttc = g.Sum(x => x.totalttc),
                 totalttc = g.Where(x => !x.totalttc.ToString().Contains("-")).Sum(x => x.totalttc),
                 totalttc1 = g.Where(x => !x.totalttc.ToString().Contains("-")).Sum(x => x.totalttc),
                 totalttc2 = g.Where(x => x.totalttc.ToString().Contains("-")).Sum(x => x.totalttc),
                 totalttcnet = g.Sum(x => x.totalttcnet),
                 remise = g.Sum(a => a.remise),
                 r = g.Sum(a => a.r),
                 siteid = g.Key.siteid,
                 sitelibelle = g.FirstOrDefault().sitelibelle,
                 pourcentage = (detcticketviewviews.Sum(a => a.totalttcnet) == 0 ? 0 : g.Sum(x => x.totalttcnet) / detcticketviewviews.Sum(a => a.totalttcnet) * 100)
             }
               ))));
            return itemrefseller;
        }
        /// <summary>
        /// Groups non-zero statdetcticketview rows by the pair of indicateur2id and indicateurid.
        /// Both labels and produit2id come from each group's first row. The CreateGame total
        /// follows these rows, then a CreateGame2 row built from per-indicateurid totals. Unlike
        /// synthesepermagasin1_items, totals whose indicateurid is 0 are not removed here.
        /// </summary>
        public List<synthesevente> synthesepermagasin4_items()
        {
            // totalttc keeps only amounts whose text has no minus, while prixttc keeps all of
            // them: amounts 40 and -15 give prixttc 25 and totalttc 40. totalhtnet repeats the net
            // TTC sum. pourcentage divides by the net TTC of detcticketviewviews and gives 0 when
            // that total is 0.
            var itemrefseller = w.requette(
w.context.statdetcticketview.Where(x => x.qte != 0)
.Select(x => new statdetcticketview()
{
    indicateurid = x.indicateurid,
    indicateur2id = x.indicateur2id,
    remise = x.remise,
    r = x.r,
    produit2id = x.produit2id,
    indicateur2libelle = x.indicateur2libelle,
    indicateurlibelle = x.indicateurlibelle,
    siteid = x.siteid,
    sitelibelle = x.sitelibelle,
    produitid = x.produitid,
    qte = x.qte,
    totalttc = x.totalttc,
    totalttcnet = x.totalttcnet,
    date = x.date.Date,
    employeeid = x.employeeid,
    couleurid = x.couleurid,
    tailleid = x.tailleid,
    categoryid = x.categoryid,
    category4id = x.category4id,
    sousfamilleid = x.sousfamilleid,
    familleid = x.familleid,
    fournisseurid = x.fournisseurid,
    couleurlibelle = x.couleurlibelle,
    taillelibelle = x.taillelibelle,
    reference = x.reference,
    barcode2 = x.barcode2
})
.GroupBy(x => new { x.indicateur2id, x.indicateurid })
.Select(g => new synthesevente()
{
    remise = g.Sum(a => a.remise),
    r = g.Sum(a => a.r),
    indicateurid = g.Key.indicateurid,
    indicateur2id = g.Key.indicateur2id,
    indicateur2libelle = g.FirstOrDefault().indicateur2libelle,
    indicateurlibelle = g.FirstOrDefault().indicateurlibelle,
    produit2id = g.FirstOrDefault().produit2id,
    qte = g.Sum(x => x.qte),
    prixttc = g.Sum(x => x.totalttc),
    totalttc = g.Where(x => !x.totalttc.ToString().Contains("-")).Sum(x => x.totalttc),
    totalttcnet = g.Sum(x => x.totalttcnet),
    totalhtnet = g.Sum(x => x.totalttcnet),
    pourcentage = (detcticketviewviews.Sum(a => a.totalttcnet) == 0 ? 0 : g.Sum(x => x.totalttcnet) / detcticketviewviews.Sum(a => a.totalttcnet) * 100)
}));
            itemrefseller.Add((synthesevente)CreateGame(detcticketviewviews.Sum(x => x.qte), detcticketviewviews.Sum(x => x.totalttcnet)));
            // Only indicateurid, qte and totalttcnet are projected, so totalttc, totalttcnet and
            // totalhtnet all hold the net TTC sum. The label is looked up in App.indicateur and is
            // empty when no entry matches.
            var itemrefseller1 = w.requette(
                          w.context.statdetcticketview.Where(x => x.qte != 0)
                          .Select(x => new statdetcticketview()
                          {
                              indicateurid = x.indicateurid,
                              qte = x.qte,
                              totalttcnet = x.totalttcnet,
                          })
                          .GroupBy(x => new { x.indicateurid })
                          .Select(g => new synthesevente()
                          {
                              indicateur2id = 0,
                              indicateurid = g.Key.indicateurid,
                              indicateurlibelle = App.indicateur.Where(x => x.indicateurid == g.Key.indicateurid).Select(x => x.libelle).FirstOrDefault() ?? "",
                              indicateur2libelle = "",
                              qte = g.Sum(x => x.qte),
                              totalttc = g.Sum(x => x.totalttcnet),
                              totalttcnet = g.Sum(x => x.totalttcnet),
                              totalhtnet = g.Sum(x => x.totalttcnet),
                              remise = 0,
                          }));
            itemrefseller.Add((synthesevente)CreateGame2(itemrefseller1));
            return itemrefseller;
        }
        /// <summary>
        /// Groups non-zero statdetcticketview rows by product and site and appends only the
        /// CreateGame total, with no CreateGame2 row. produit2id is set to -1 on every grouped row.
        /// prixttc and totalttc hold the same sum of all amounts, with no sign split.
        /// </summary>
        public List<synthesevente> synthesepermagasin_items()
        {
            // Because product and site form the key, a product sold at two sites gives two rows.
            // Each row's indicateurid and indicateur2id come from two separate produitsview
            // lookups and repeat the first match found for that product.
            var itemrefseller = w.requette(
                        w.context.statdetcticketview
                        .Where(x => x.qte != 0)
                        .Select(x => new
                        {
                            indicateurid = x.indicateurid,
                            indicateur2id = x.indicateur2id,
                            remise = x.remise,
                            r = x.r,
                            produitid = x.produitid,
                            siteid = x.siteid,
                            qte = x.qte,
                            totalttc = x.totalttc,
                            totalttcnet = x.totalttcnet,
                            productivittc = x.totalttcnet,
                            total = x.totalttcnet,
                            date = x.date,
                            employeeid = x.employeeid,
                            categoryid = x.categoryid,
                            category4id = x.category4id,
                            sousfamilleid = x.sousfamilleid,
                            familleid = x.familleid,
                            fournisseurid = x.fournisseurid
                        })
                        .GroupBy(x => new
                        {
                            x.produitid,
                            x.siteid
                        })
                        .Select(g => new synthesevente()
                        {
                            indicateur2id = w.requette(w.context.produitsview.Where(x => x.produitid == g.Key.produitid)).FirstOrDefault().indicateur2id,
                            indicateurid = w.requette(w.context.produitsview.Where(x => x.produitid == g.Key.produitid)).FirstOrDefault().indicateurid,
                            produitid = g.Key.produitid,
                            produit2id = -1,
                            siteid = g.Key.siteid,
                            qte = g.Sum(x => x.qte),
                            prixttc = g.Sum(x => x.totalttc),
                            totalttc = g.Sum(x => x.totalttc),
                            totalttcnet = g.Sum(x => x.totalttcnet),
                            remise = g.Sum(a => a.remise),
                            r = g.Sum(a => a.r)
                        })
                        );
            // The total again comes from detcticketviewviews rather than from the
            // statdetcticketview rows grouped above.
            itemrefseller.Add((synthesevente)CreateGame(detcticketviewviews.Sum(x => x.qte), detcticketviewviews.Sum(x => x.totalttcnet)));
            return itemrefseller;
        }
        /// <summary>
        /// Works at variant level. statdetcticketview rows are grouped by produit2id and siteid,
        /// described from produitsview and one produitctview listing, and then broken down by
        /// product, colour and size. The returned list holds those breakdown rows, then the
        /// CreateGame total over query6's non-zero rows, then a CreateGame2 row built from every
        /// query6 row converted by CreateGame5.
        /// </summary>
        public List<synthesevente> synthesepermagasin5_items()
        {
            // ToList loads every statdetcticketview row, zero quantities included, before the
            // projection and grouping run in memory. The produitsview join is an inner join of the
            // group's produit2id against produitid, so a group with no such product row is dropped
            // and counts in no total below. Numeric ids come from the group's first ticket row,
            // and descriptive labels come from produitsview. couleurid and tailleid come from the
            // chosen listing, while couleurid2 and tailleid2 come from the first ticket row, so
            // the two pairs can differ. Without a listing, colour and size are 0.
            var query6 = from s1 in w.requette(w.context.statdetcticketview
                       .ToList()
                       .Select(x => new statdetcticketview() { produit2libelle = x.produit2libelle, produit2id = x.produit2id, couleurid = x.couleurid, tailleid = x.tailleid, siteid = x.siteid, employeeid = x.employeeid, indicateurid = x.indicateurid, indicateur2id = x.indicateur2id, remise = x.remise, produitid = x.produitid, qte = x.qte, totalttc = x.totalttc, totalttcnet = x.totalttcnet, date = x.date, categoryid = x.categoryid, category4id = x.category4id, sousfamilleid = x.sousfamilleid, familleid = x.familleid, fournisseurid = x.fournisseurid })
           .GroupBy(x => new { x.produit2id, x.siteid }))
                         join p1 in w.requette(w.context.produitsview
                                                     .Select(x => new produitsview() { produitid = x.produitid, fournisseurlibelle = x.fournisseurlibelle, sousfamillelibelle = x.sousfamillelibelle, famillelibelle = x.famillelibelle, categorylibelle = x.categorylibelle, category2libelle = x.category2libelle, category3libelle = x.category3libelle, category4libelle = x.category4libelle, indicateurid = x.indicateurid, indicateur2id = x.indicateur2id, indicateurlibelle = x.indicateurlibelle })
                                                     )
                                       on s1.Key.produit2id equals p1.produitid
                         join det1 in w.requette(w.context.produitctview
                                                             .Select(x => new produitctview() { produit2id = x.produit2id, siteid = x.siteid, sitelibelle = x.sitelibelle, produitid = x.produitid, couleurid = x.couleurid, tailleid = x.tailleid, couleurlibelle = x.couleurlibelle, taillelibelle = x.taillelibelle })
                                                         )
                                       on new { s1.Key.produit2id } equals new { det1.produit2id } into s2

                         from det in s2.OrderByDescending(d => d.siteid == s1.Key.siteid).Take(1).DefaultIfEmpty(new produitctview() { couleurid = 0, tailleid = 0 })
                         select new synthesevente()
                         {
                             // The variant join matches on produit2id, and a single listing is
                             // kept per group, preferring the group's own shop. Each group
                             // therefore produces one row carrying the full group sums.
                             fournisseurid = s1.FirstOrDefault().fournisseurid,
                             fournisseurlibelle = p1.fournisseurlibelle,
                             famillelibelle = p1.famillelibelle,
                             sousfamillelibelle = p1.sousfamillelibelle,
                             categorylibelle = p1.categorylibelle,
                             category4libelle = p1.category4libelle,
                             category2libelle = p1.category2libelle,
                             category3libelle = p1.category3libelle,
                             reference = det.reference,
                             categoryid = (int)s1.FirstOrDefault().categoryid,
                             category4id = (int)s1.FirstOrDefault().category4id,
                             sousfamilleid = (int)s1.FirstOrDefault().sousfamilleid,
                             familleid = (int)s1.FirstOrDefault().familleid,
                             code = det.code,
                             indicateurid = p1.indicateurid,
                             indicateur2id = p1.indicateur2id,
                             indicateurlibelle = p1.indicateurlibelle,
                             remise = s1.FirstOrDefault().remise,
                             sitelibelle = det.sitelibelle,
                             employeeid = s1.FirstOrDefault().employeeid,
                             produit2libelle = s1.FirstOrDefault().produit2libelle,
                             produit2id = s1.FirstOrDefault().produit2id,
                             produitid = s1.FirstOrDefault().produitid,
                             couleurlibelle = det.couleurlibelle,
                             taillelibelle = det.taillelibelle,
                             siteid = s1.FirstOrDefault().siteid,
                             couleurid = (int)det.couleurid,
                             tailleid = (int)det.tailleid,
                             couleurid2 = s1.FirstOrDefault().couleurid,
                             tailleid2 = s1.FirstOrDefault().tailleid,
                             qte = s1.Sum(x => x.qte),
                             totalttc = s1.Sum(x => x.totalttc),
                             totalttcnet = s1.Sum(x => x.totalttcnet),
                             totalhtnet = s1.Sum(x => x.totalttcnet),
                             pourcentage = (detcticketviewviews.Sum(a => a.totalttcnet) == 0 ? 0 : s1.Sum(x => x.totalttcnet) / detcticketviewviews.Sum(a => a.totalttcnet) * 100)

                         };
            // Regroups the non-zero query6 rows by produit2id and siteid, then by produitid,
            // couleurid and tailleid, giving one row per innermost group. Here pourcentage is a
            // share of the produit2id-and-siteid group, not of detcticketviewviews. When query6
            // holds a single row for that key, the innermost group is that row, so the share is
            // 100, or 0 when the row's net is 0.
            var query7 = from s1 in query6.Where(x => x.qte != 0)
                           .GroupBy(a => new { a.produit2id, a.siteid })
                         from i in s1.GroupBy(a => a.produitid)
                         from i1 in i.GroupBy(a => a.couleurid)
                         from i2 in i1.GroupBy(a => a.tailleid)

                         select new synthesevente()
                         {
                             // totalhtnet is summed from query6's totalhtnet, which already holds
                             // the net TTC sum. siteid is read from the product-level group and
                             // couleurid from the colour-level group. These match i2's first row,
                             // because i2 is a subset of both groups and every row in a group
                             // shares its key.
                             fournisseurid = i2.FirstOrDefault().fournisseurid,
                             fournisseurlibelle = i2.FirstOrDefault().fournisseurlibelle,
                             famillelibelle = i2.FirstOrDefault().famillelibelle,
                             sousfamillelibelle = i2.FirstOrDefault().sousfamillelibelle,
                             categorylibelle = i2.FirstOrDefault().categorylibelle,
                             category4libelle = i2.FirstOrDefault().category4libelle,
                             category2libelle = i2.FirstOrDefault().category2libelle,
                             category3libelle = i2.FirstOrDefault().category3libelle,
                             reference = i2.FirstOrDefault().reference,
                             categoryid = (int)i2.FirstOrDefault().categoryid,
                             category4id = (int)i2.FirstOrDefault().category4id,
                             sousfamilleid = (int)i2.FirstOrDefault().sousfamilleid,
                             familleid = (int)i2.FirstOrDefault().familleid,
                             code = i2.FirstOrDefault().code,
                             indicateurid = i2.FirstOrDefault().indicateurid,
                             indicateur2id = i2.FirstOrDefault().indicateur2id,
                             indicateurlibelle = i2.FirstOrDefault().indicateurlibelle,
                             remise = i2.FirstOrDefault().remise,
                             sitelibelle = i2.FirstOrDefault().sitelibelle,
                             employeeid = i2.FirstOrDefault().employeeid,
                             produit2libelle = i2.FirstOrDefault().produit2libelle,
                             produit2id = i2.FirstOrDefault().produit2id,
                             produitid = i2.FirstOrDefault().produitid,
                             siteid = i.FirstOrDefault().siteid,
                             couleurid = i1.FirstOrDefault().couleurid,
                             tailleid = i2.FirstOrDefault().tailleid,
                             couleurid2 = i2.FirstOrDefault().couleurid,
                             tailleid2 = i2.FirstOrDefault().tailleid,
                             qte = i2.Sum(a => a.qte),
                             totalttc = i2.Sum(x => x.totalttc),
                             totalttcnet = i2.Sum(x => x.totalttcnet),
                             totalhtnet = i2.Sum(x => x.totalhtnet),
                             pourcentage = (s1.Sum(a => a.totalttcnet) == 0 ? 0 : i2.Sum(a => a.totalttcnet) / s1.Sum(a => a.totalttcnet) * 100)

                         };
            // query6 is deferred. requette here, the CreateGame5 conversion and the two Sums below
            // each re-run its grouping and joins over the rows loaded when it was built.
            var synthese1 = w.requette(query7);
            // synthese2 takes every query6 row, including groups whose qte is 0, which query7 and
            // the grand total both skip.
            var synthese2 = w.requette(query6.ToList().Select(x => (synthesevente)CreateGame5(x)));
            // The grand total covers the non-zero query6 rows, one per variant-and-shop group.
            synthese1.Add((synthesevente)CreateGame(query6.Where(x => x.qte != 0).Sum(x => x.qte), query6.Where(x => x.qte != 0).Sum(x => x.totalttcnet)));
            // The CreateGame2 row is appended last, after the grand total, in the same order as in
            // the other methods that add one.
            synthese1.Add((synthesevente)CreateGame2(synthese2));
            return synthese1;
        }
    }
}
