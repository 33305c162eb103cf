/*
 * Builds a sales synthesis for the view from the user's filters and two indicator combo boxes. The
 * selected sites, families, sub-families, seasons and rayons become id lists. These are passed
 * with the date range and a supplier id to the getjournalproduit database function. Its lines are
 * enriched in memory with product and article data, then grouped by the chosen indicator (and an
 * optional second one) into synthesevente rows for the grid. From the same data it builds a
 * top-ten set for the first pie series and, depending on whether rows are per product, either a
 * top-ten indicator set or two per-rayon top-five colour charts. A progress dialog is opened first
 * and closed at the end on both the success and the error path; any exception ends the work early
 * and is shown in a message box.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Data;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    public partial class syntheseventeView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Runs the whole refresh in one pass: query, enrich, group, sort, bind the grid, configure
        /// columns and grouping, then fill the charts. Every stage reads the combo boxes and
        /// selections at call time, so the result reflects the UI state when the call starts.
        /// </summary>
        private void Afficher2(object obj)
        {
            try
            {
                // The dialog is kept in the field pb so the close after the catch can reach it;
                // progress is then reported in steps from 10 to 100 as each stage finishes.
                pb = new ProgressDialog();
                pb.SetProgressProprity(1d, 100d, false);
                pb.Show();
                pb.UpdateProgress(10d);

                // Each filter list stays null when its selection is null and is passed to the
                // database function as null; a selection that exists but is empty yields an empty
                // list instead, which is passed as is.
                List<int> distsiteid = null;
                List<int> distfamilleid = null;
                List<int> distsousfamilleid = null;
                List<int> distsaisonid = null;
                List<int> distrayonid = null;
                // Starts true and is cleared below when the site selection does not actually
                // narrow anything; it only affects the per-site stock sum used for article rows.
                bool issite = true;

                if (Selectedsites != null)
                {
                    distsiteid = new List<int>();
                    // Collects the keys of the selected items; the same pattern repeats for each
                    // filter below, each reading its own id property.
                    foreach (site st in Selectedsites)
                        distsiteid.Add(st.siteid);
                }
                if (Selectedfamilles != null)
                {
                    distfamilleid = new List<int>();
                    foreach (famille fm in Selectedfamilles)
                        distfamilleid.Add(fm.familleid);
                }
                if (Selectedsousfamilles != null)
                {
                    distsousfamilleid = new List<int>();
                    foreach (sousfamille sf in Selectedsousfamilles)
                        distsousfamilleid.Add(sf.sousfamilleid);
                }
                if (Selectedsaisons != null)
                {
                    distsaisonid = new List<int>();
                    foreach (category4 sa in Selectedsaisons)
                        distsaisonid.Add(sa.category4id);
                }
                if (Selectedrayons != null)
                {
                    distrayonid = new List<int>();
                    foreach (category ry in Selectedrayons)
                        distrayonid.Add(ry.categoryid);
                }

                // A supplier filter applies only for a strictly positive id; zero or a negative
                // value sends null to the database function, so no supplier restriction is made.
                bool isfournisseur = false;
                if (Myfournisseurid > 0)
                    isfournisseur = true;

                // Copied into locals so the interpolated SQL below captures them as query
                // parameters.
                DateTime? dated = datedebut;
                DateTime? datef = datefin;
                pb.UpdateProgress(20d);

                // Product and third-party filters are always null here, and the list for the extra
                // category filter is always null too, so the function is never narrowed by those
                // arguments from this method.
                long? produitid = null;
                long? tierid = null;
                long? fournisseurid = isfournisseur ? Myfournisseurid : null;
                List<int> distautreid = null;

                // No selection, an empty selection or a selection of every site is treated the
                // same. For example, with 4 sites known and 4 selected, issite becomes false and
                // per-site stock is summed over all sites.
                if (distsiteid == null || distsiteid.Count == 0 || distsiteid.Count == sites.Count)
                    issite = false;

                // Fixed flags passed positionally to the database function; their meaning is
                // defined by that function, and their order must match its signature.
                bool option1 = true;
                bool option2 = false;
                bool option3 = false;
                bool option4 = true;

                // With FromSql each interpolated value becomes a database parameter rather than
                // inline text, so the argument order is the contract with the function.
                // AsNoTracking keeps the rows out of the change tracker and ToList loads them, so
                // every join and grouping after this runs in memory.
                List<getjournalproduit> journal = mycontext.getjournalproduit
                    .FromSql($"select  vdetid, vtypeid, vfamilleid, vsousfamilleid , vproduitid , vsiteid , vtierid , vproduitcode , vproduitlibelle , vdate, vdocid , vpiecetype , vdoctype , vcommercial , vdescription , vdoclibelle , vtiers , vdocnumero , vqteentree,vqtesortie,vqtediff , vqtetrans , vht , vttc , vtotalht,vremise,vtotalhtnet,vtva,vtaxe1,vtaxe2,vtotalttc,vtotalttcnet,vfamille,vsousfamille,vtaille ,vcouleur,vdocorigin,vsitelibelle,vcategoryid,vcategory4id,vcategorylibelle,vcategory4libelle,vreference,vsiterecepteurid,vsiterecepteurlibelle,vfrsid,vfrslibelle,vtotalcoutht,vtotalcoutttc from getjournalproduit({produitid},{tierid},{fournisseurid},{dated},{datef},{option1},{option2},{option3},{option4},{distsiteid},{distfamilleid},{distsousfamilleid},{distautreid},{true},{mydbinit.ignoreticket},{true},{distrayonid},{distsaisonid},{mydbinit.isproduction},{mydbinit.ignorecfacture},{mydbinit.ischiffrage})")
                    .AsNoTracking()
                    .ToList();

                // The distinct product ids of the journal limit the product and article lookups to
                // what is actually referenced; an empty journal gives an empty list and both
                // lookups return nothing.
                List<long> disprodid = journal.Select(x => x.vproduitid).Distinct().ToList();
                List<produitsview> produits = mycontext.produitsviews.AsNoTracking()
                    .Where(x => disprodid.Any(vv => vv == x.produitid)).ToList();
                pb.UpdateProgress(30d);
                // Article rows are later matched on produit2id against the journal's vproduitid,
                // so a journal line links to the article whose variant id equals that value.
                List<produitctview> articles = mycontext.produitctviews.AsNoTracking()
                    .Where(x => disprodid.Any(vv => vv == x.produitid)).ToList();

                // Two left joins: a missing product is replaced by a blank produitsview so l0 is
                // never null and its fields keep their default values, while a missing article
                // leaves l2 null and each article field is guarded. Each matching product or
                // article produces its own output row for the same journal line.
                List<statdetcticketview> ventes = (from vente1 in journal
                                              join prr in produits on vente1.vproduitid equals prr.produitid into det1
                                              from l0 in det1.DefaultIfEmpty(new produitsview())
                                              join prr2 in articles on vente1.vproduitid equals prr2.produit2id into det2
                                              from l2 in det2.DefaultIfEmpty()
                                              select new statdetcticketview
                                              {
                                                  // When no product matched, this is the default value
                                                  // of the blank product, so such lines group together
                                                  // under that key.
                                                  produitid = l0.produitid,
                                                  produit2id = l2 != null ? l2.produit2id : 0,
                                                  siteid = vente1.vsiteid,
                                                  sitelibelle = vente1.vsitelibelle,
                                                  date = vente1.vdate,
                                                  fournisseurid = l0.fournisseurid,
                                                  familleid = l0.familleid,
                                                  sousfamilleid = l0.sousfamilleid,
                                                  categoryid = l0.categoryid,
                                                  category4id = l0.category4id,
                                                  fournisseurlibelle = l0.fournisseur,
                                                  famillelibelle = l0.famillelibelle,
                                                  sousfamillelibelle = l0.sousfamillelibelle,
                                                  categorylibelle = l0.categorylibelle,
                                                  category4libelle = l0.category4libelle,
                                                  libelle = l0.produitlibelle,
                                                  couleurid = l2 != null ? l2.couleurid.Value : 0,
                                                  tailleid = l2 != null ? l2.tailleid.Value : 0,
                                                  couleurlibelle = l2 != null ? l2.couleurlibelle : "",
                                                  taillelibelle = l2 != null ? l2.taillelibelle : "",
                                                  reference = l0.reference,
                                                  code = l0.produitcode,
                                                  barcode = l2 != null ? l2.barcode2 : l0.barcode2,
                                                  htachat = l0.ht_achat,
                                                  ttcachat = l0.ttc_achat,
                                                  prixht = l0.ht_vente,
                                                  prixttc = l0.ttc_vente,
                                                  qte = vente1.vqtesortie - vente1.vqteentree,
                                                  totalttc = vente1.vtotalttc,
                                                  totalttcnet = vente1.vtotalttcnet,
                                                  totalhtnet = vente1.vtotalhtnet,
                                                  totalht = vente1.vtotalht
                                              }).ToList();

                // With no selection the first indicator defaults to 1 and the second to 0; a
                // second indicator of 0 means no second grouping level anywhere below.
                int indicateur = comboindicateur.EditValue != null ? (comboindicateur.EditValue as indicateurstat).id : 1;
                int indicateur2 = comboindicateur2.EditValue != null ? (comboindicateur2.EditValue as indicateurstat).id : 0;
                // Index 0 chooses the net amount including tax, any other index the quantity. The
                // string is used both as the sort criterion and as the chart value member, so it
                // must match a property name of synthesevente.
                string libperformance = comboperformance.SelectedIndex == 0 ? "totalttcnet" : "qte";
                string libindicateur = comboindicateur.EditValue != null ? (comboindicateur.EditValue as indicateurstat).libelle : "Libelle";
                string libindicateur2 = comboindicateur2.EditValue != null ? (comboindicateur2.EditValue as indicateurstat).libelle : " ";
                // The chosen indicator label is also stored in the indicateurlib field, outside
                // this method's locals.
                indicateurlib = libindicateur;
                // Grand totals over all enriched lines, computed once and passed unchanged to
                // every row builder below.
                decimal totalttc = ventes.Sum(x => x.totalttcnet);
                decimal totalqte = ventes.Sum(x => x.qte);
                pb.UpdateProgress(40d);

                List<synthesevente> lignes = new List<synthesevente>();
                // Not a copy: tickets and ventes refer to the same list.
                List<statdetcticketview> tickets = ventes;

                // Selects the grouping key from the first indicator; a value outside 1 to 15
                // matches no case and leaves lignes empty, so the grid and charts show no
                // indicator rows.
                switch (indicateur)
                {
                    case 1:
                        // With a second indicator, rows are keyed on product plus that second
                        // dimension; a second value outside 1 to 8 leaves lignes empty.
                        if (indicateur2 > 0)
                        {
                            switch (indicateur2)
                            {
                                case 1:
                                    lignes = tickets.GroupBy(x => new { x.produitid, x.siteid })
                                        .Select(g => LigneProduitSite(g, totalttc, totalqte)).ToList();
                                    break;
                                case 2:
                                    lignes = tickets.GroupBy(x => new { x.produitid, x.fournisseurid })
                                        .Select(g => LigneProduitFournisseur(g, totalttc, totalqte)).ToList();
                                    break;
                                case 3:
                                    lignes = tickets.GroupBy(x => new { x.produitid, x.categoryid })
                                        .Select(g => LigneProduitRayon(g, totalttc, totalqte)).ToList();
                                    break;
                                case 4:
                                    lignes = tickets.GroupBy(x => new { x.produitid, x.category4id })
                                        .Select(g => LigneProduitSaison(g, totalttc, totalqte)).ToList();
                                    break;
                                case 5:
                                    lignes = tickets.GroupBy(x => new { x.produitid, x.sousfamilleid })
                                        .Select(g => LigneProduitSousFamille(g, totalttc, totalqte)).ToList();
                                    break;
                                case 6:
                                    lignes = tickets.GroupBy(x => new { x.produitid, x.familleid })
                                        .Select(g => LigneProduitFamille(g, totalttc, totalqte)).ToList();
                                    break;
                                case 7:
                                    // Grouping on date.Date joins all times of the same calendar
                                    // day.
                                    lignes = tickets.GroupBy(x => new { x.produitid, x.date.Date })
                                        .Select(g => LigneProduitJour(g, totalttc, totalqte)).ToList();
                                    break;
                                case 8:
                                    // Year and month are both in the key, so the same month in two
                                    // different years stays in two separate rows.
                                    lignes = tickets.GroupBy(x => new { x.produitid, x.date.Year, x.date.Month })
                                        .Select(g => LigneProduitMois(g, totalttc, totalqte)).ToList();
                                    break;
                            }
                        }
                        else
                        {
                            // Without a second level there is one row per product id.
                            lignes = tickets.GroupBy(x => x.produitid)
                                .Select(g => LigneProduit(g, totalttc, totalqte)).ToList();
                        }
                        break;
                    case 2:
                        // One row per colour id; lines with no article share the colour key 0.
                        lignes = tickets.GroupBy(x => x.couleurid)
                            .Select(g => LigneCouleur(g, totalttc, totalqte)).ToList();
                        break;
                    case 3:
                        lignes = tickets.GroupBy(x => x.tailleid)
                            .Select(g => LigneTaille(g, totalttc, totalqte)).ToList();
                        break;
                    case 4:
                        lignes = tickets.GroupBy(x => x.siteid)
                            .Select(g => LigneSite(g, totalttc, totalqte)).ToList();
                        break;
                    case 5:
                        lignes = tickets.GroupBy(x => x.employeeid)
                            .Select(g => LigneVendeur(g, totalttc, totalqte)).ToList();
                        break;
                    case 6:
                        // Article mode loads three stock sets. The first keeps rows for one fixed
                        // site id with positive stock, as is without summing.
                        List<stock2> stockdepot = mycontext.stock2s.AsNoTracking()
                            .Where(x => x.siteid == 101 && x.qtestock > 0).ToList();
                        // Positive stock summed per article over every site; rows with zero or
                        // negative stock are left out before summing.
                        List<stock2> stockglobal = mycontext.stock2s.AsNoTracking()
                            .Where(x => x.qtestock > 0)
                            .GroupBy(x => x.produit2id)
                            .Select(x => new stock2 { produit2id = x.Key, qtestock = x.Sum(j => j.qtestock) })
                            .ToList();
                        // Same sum limited to the selected sites when issite is true; otherwise
                        // the condition is true for every row and the result matches the global
                        // sum.
                        List<stock2> stocksites = mycontext.stock2s.AsNoTracking()
                            .Where(x => x.qtestock > 0 && (issite ? distsiteid.Contains((int)x.siteid) : true))
                            .GroupBy(x => x.produit2id)
                            .Select(x => new stock2 { produit2id = x.Key, qtestock = x.Sum(j => j.qtestock) })
                            .ToList();
                        if (indicateur2 > 0)
                        {
                            List<synthesevente> lignesarticle = new List<synthesevente>();
                            switch (indicateur2)
                            {
                                case 1:
                                    // Same second-level dimensions as the product case, but keyed
                                    // on the article id so sizes and colours of a product stay
                                    // apart.
                                    lignesarticle = tickets.GroupBy(x => new { x.produit2id, x.siteid })
                                        .Select(g => LigneArticleSite(g, totalttc, totalqte)).ToList();
                                    break;
                                case 2:
                                    lignesarticle = tickets.GroupBy(x => new { x.produit2id, x.fournisseurid })
                                        .Select(g => LigneArticleFournisseur(g, totalttc, totalqte)).ToList();
                                    break;
                                case 3:
                                    lignesarticle = tickets.GroupBy(x => new { x.produit2id, x.categoryid })
                                        .Select(g => LigneArticleRayon(g, totalttc, totalqte)).ToList();
                                    break;
                                case 4:
                                    lignesarticle = tickets.GroupBy(x => new { x.produit2id, x.category4id })
                                        .Select(g => LigneArticleSaison(g, totalttc, totalqte)).ToList();
                                    break;
                                case 5:
                                    lignesarticle = tickets.GroupBy(x => new { x.produit2id, x.sousfamilleid })
                                        .Select(g => LigneArticleSousFamille(g, totalttc, totalqte)).ToList();
                                    break;
                                case 6:
                                    lignesarticle = tickets.GroupBy(x => new { x.produit2id, x.familleid })
                                        .Select(g => LigneArticleFamille(g, totalttc, totalqte)).ToList();
                                    break;
                                case 7:
                                    lignesarticle = tickets.GroupBy(x => new { x.produit2id, x.date.Date })
                                        .Select(g => LigneArticleJour(g, totalttc, totalqte)).ToList();
                                    break;
                                case 8:
                                    lignesarticle = tickets.GroupBy(x => new { x.produit2id, x.date.Year, x.date.Month })
                                        .Select(g => LigneArticleMois(g, totalttc, totalqte)).ToList();
                                    break;
                            }
                            // Each article row gets its three stock figures through left joins; an
                            // article absent from a stock set gets zero for that figure. The rows
                            // are rebuilt field by field, so any synthesevente field not copied
                            // here is lost from the builder's result.
                            lignes = (from l1 in lignesarticle
                                      join l2 in stockglobal on l1.produit2id equals l2.produit2id into det2
                                      from stk2 in det2.DefaultIfEmpty()
                                      join l3 in stockdepot on l1.produit2id equals l3.produit2id into det3
                                      from stk3 in det3.DefaultIfEmpty()
                                      join stk in stocksites on l1.produit2id equals stk.produit2id into det5
                                      from detk in det5.DefaultIfEmpty()
                                      select new synthesevente
                                      {
                                          indicateurid = l1.indicateurid,
                                          indicateur2id = l1.indicateur2id,
                                          indicateur2libelle = l1.indicateur2libelle,
                                          remise = l1.remise,
                                          indicateurlibelle = l1.indicateurlibelle,
                                          fournisseurlibelle = l1.fournisseurlibelle,
                                          famillelibelle = l1.famillelibelle,
                                          sousfamillelibelle = l1.sousfamillelibelle,
                                          categorylibelle = l1.categorylibelle,
                                          category4libelle = l1.category4libelle,
                                          reference = l1.reference,
                                          barcode2 = l1.barcode2,
                                          code = l1.code,
                                          taillelibelle = l1.taillelibelle,
                                          couleurlibelle = l1.couleurlibelle,
                                          produit2id = l1.produit2id,
                                          produitid = l1.produitid,
                                          qte = l1.qte,
                                          prixttc = l1.prixttc,
                                          totalttc = l1.totalttc,
                                          totalttcnet = l1.totalttcnet,
                                          totalhtnet = l1.totalhtnet,
                                          pourcentage = l1.pourcentage,
                                          sitelibelle = l1.sitelibelle,
                                          qtedispo = stk2 == null ? decimal.Zero : stk2.qtestock,
                                          qtedepot = stk3 == null ? decimal.Zero : stk3.qtestock,
                                          qtestock = detk == null ? decimal.Zero : detk.qtestock
                                      }).ToList();
                        }
                        else
                        {
                            // The single-level article rows go through the same three stock joins;
                            // the second-level fields are not set here because there is no second
                            // level.
                            lignes = (from l1 in tickets.GroupBy(x => x.produit2id).Select(g => LigneArticle(g, totalttc, totalqte)).ToList()
                                      join l2 in stockglobal on l1.produit2id equals l2.produit2id into det2
                                      from stk2 in det2.DefaultIfEmpty()
                                      join l3 in stockdepot on l1.produit2id equals l3.produit2id into det3
                                      from stk3 in det3.DefaultIfEmpty()
                                      join stk in stocksites on l1.produit2id equals stk.produit2id into det5
                                      from detk in det5.DefaultIfEmpty()
                                      select new synthesevente
                                      {
                                          indicateurid = l1.indicateurid,
                                          remise = l1.remise,
                                          indicateurlibelle = l1.indicateurlibelle,
                                          fournisseurlibelle = l1.fournisseurlibelle,
                                          famillelibelle = l1.famillelibelle,
                                          sousfamillelibelle = l1.sousfamillelibelle,
                                          categorylibelle = l1.categorylibelle,
                                          category4libelle = l1.category4libelle,
                                          reference = l1.reference,
                                          barcode2 = l1.barcode2,
                                          code = l1.code,
                                          taillelibelle = l1.taillelibelle,
                                          couleurlibelle = l1.couleurlibelle,
                                          produit2id = l1.produit2id,
                                          produitid = l1.produitid,
                                          qte = l1.qte,
                                          prixttc = l1.prixttc,
                                          totalttc = l1.totalttc,
                                          totalttcnet = l1.totalttcnet,
                                          totalhtnet = l1.totalhtnet,
                                          pourcentage = l1.pourcentage,
                                          sitelibelle = l1.sitelibelle,
                                          qtedispo = stk2 == null ? decimal.Zero : stk2.qtestock,
                                          qtedepot = stk3 == null ? decimal.Zero : stk3.qtestock,
                                          qtestock = detk == null ? decimal.Zero : detk.qtestock
                                      }).ToList();
                        }
                        break;
                    case 7:
                        // Keys for rayon, season, sub-family, family and supplier come from the
                        // blank product's default values when a line had no product match.
                        lignes = tickets.GroupBy(x => x.categoryid)
                            .Select(g => LigneRayon(g, totalttc, totalqte)).ToList();
                        break;
                    case 8:
                        lignes = tickets.GroupBy(x => x.category4id)
                            .Select(g => LigneSaison(g, totalttc, totalqte)).ToList();
                        break;
                    case 9:
                        lignes = tickets.GroupBy(x => x.sousfamilleid)
                            .Select(g => LigneSousFamille(g, totalttc, totalqte)).ToList();
                        break;
                    case 10:
                        lignes = tickets.GroupBy(x => x.familleid)
                            .Select(g => LigneFamille(g, totalttc, totalqte)).ToList();
                        break;
                    case 11:
                        lignes = tickets.GroupBy(x => x.fournisseurid)
                            .Select(g => LigneFournisseur(g, totalttc, totalqte)).ToList();
                        break;
                    case 12:
                        // Groups by hour of day only, so sales at 10 o'clock on different dates
                        // fall into the same row.
                        lignes = tickets.GroupBy(x => x.date.Hour)
                            .Select(g => LigneHeure(g, totalttc, totalqte)).ToList();
                        break;
                    case 13:
                        lignes = tickets.GroupBy(x => x.date.Date)
                            .Select(g => LigneJour(g, totalttc, totalqte)).ToList();
                        break;
                    case 14:
                        // The week key comes from GetWeekNumber alone, so the same week number in
                        // different years falls into one row.
                        lignes = tickets.GroupBy(x => GetWeekNumber(x.date))
                            .Select(g => LigneSemaine(g, totalttc, totalqte)).ToList();
                        break;
                    case 15:
                        lignes = tickets.GroupBy(x => new { x.date.Year, x.date.Month })
                            .Select(g => LigneMois(g, totalttc, totalqte)).ToList();
                        break;
                }

                // Indicators 1 to 11 are ranked by the chosen performance value, largest first;
                // the time-based ones from 12 on keep ascending indicateurid order instead.
                if (indicateur < 12)
                {
                    // With a second level, rows are first ordered by indicateur2id so each
                    // second-level value stays together, and are ranked by performance inside it;
                    // this order matches the grid grouping set below.
                    if ((indicateur == 1 || indicateur == 6) && indicateur2 > 0)
                        Listedets = new ObservableCollection<synthesevente>(lignes.OrderBy(x => x.indicateur2id).ThenByDescending(x => ValeurPerformance(x, libperformance)));
                    else
                        Listedets = new ObservableCollection<synthesevente>(lignes.OrderByDescending(x => ValeurPerformance(x, libperformance)));
                }
                else
                {
                    Listedets = new ObservableCollection<synthesevente>(lignes.OrderBy(x => x.indicateurid));
                }

                pb.UpdateProgress(50d);
                // Binding replaces the grid source with the freshly built collection on each call.
                gridControl.ItemsSource = Listedets;
                pb.UpdateProgress(60d);

                // True for product and article rows; it drives which descriptive columns show and
                // whether the rayon charts or the second chart appear.
                bool parproduit = indicateur == 1 || indicateur == 6;
                // Columns are looked up by field name, so each name here must exist in the grid's
                // column set.
                gridControl.Columns["indicateurlibelle"].Header = libindicateur;
                gridControl.Columns["indicateur2libelle"].Header = libindicateur2;
                gridControl.Columns["remise"].Visible = parproduit;
                gridControl.Columns["fournisseurlibelle"].Visible = parproduit;
                gridControl.Columns["famillelibelle"].Visible = parproduit;
                gridControl.Columns["sousfamillelibelle"].Visible = parproduit;
                gridControl.Columns["categorylibelle"].Visible = parproduit;
                gridControl.Columns["category4libelle"].Visible = parproduit;
                gridControl.Columns["reference"].Visible = parproduit;
                gridControl.Columns["barcode2"].Visible = parproduit;
                // The three stock columns and the size and colour columns are only filled in
                // article mode, so they are shown only then.
                gridControl.Columns["qtestock"].Visible = indicateur == 6;
                gridControl.Columns["qtedispo"].Visible = indicateur == 6;
                gridControl.Columns["qtedepot"].Visible = indicateur == 6;
                gridControl.Columns["code"].Visible = parproduit;
                gridControl.Columns["taillelibelle"].Visible = indicateur == 6 && parproduit;
                gridControl.Columns["couleurlibelle"].Visible = indicateur == 6 && parproduit;
                // The second-level column stays hidden when no second indicator is chosen.
                gridControl.Columns["indicateur2libelle"].Visible = indicateur2 > 0;

                // For per-product or per-article rows with a second level, the grid is grouped on
                // the second-level label, with quantity and net amount summed under each group.
                if (parproduit && indicateur2 > 0)
                {
                    // The column is found by a substring match on its field name.
                    GridColumn colonnegroupe = gridControl.Columns.FirstOrDefault(o => o.FieldName.Contains("indicateur2libelle"));
                    gridControl.GroupBy(colonnegroupe, 0, true);
                    // Earlier summaries are cleared first so repeated calls do not stack duplicate
                    // group totals.
                    if (gridControl.GroupSummary != null)
                        gridControl.GroupSummary.Clear();
                    gridControl.GroupSummary.Add(new GridSummaryItem
                    {
                        SummaryType = SummaryItemType.Sum,
                        FieldName = "qte",
                        DisplayFormat = "0.###",
                        ShowInColumn = "qte"
                    });
                    gridControl.GroupSummary.Add(new GridSummaryItem
                    {
                        SummaryType = SummaryItemType.Sum,
                        FieldName = "totalttcnet",
                        DisplayFormat = "# ### ##0.000",
                        ShowInColumn = "totalttcnet"
                    });
                }
                else
                {
                    // Removes grouping left from an earlier call, along with its summaries.
                    gridControl.GroupCount = 0;
                    if (gridControl.GroupSummary != null)
                        gridControl.GroupSummary.Clear();
                }
                // The refresh applies the new grouping and summaries before the groups are
                // expanded so every group starts open.
                gridControl.RefreshData();
                gridControl.ExpandAllGroups();
                pb.UpdateProgress(70d);

                // The first pie's top ten is built from the enriched lines rather than lignes, so
                // it ignores the second indicator: per article in article mode, per product
                // otherwise.
                List<synthesevente> top10 = new List<synthesevente>();
                if (indicateur == 6)
                {
                    top10 = tickets.GroupBy(x => x.produit2id)
                        .Where(x => x.Sum(a => a.qte) > 0)
                        .Select(g => LigneTopArticle(g, totalttc, totalqte))
                        .OrderByDescending(x => ValeurPerformance(x, libperformance))
                        .Take(10)
                        .ToList();
                }
                else
                {
                    top10 = tickets.GroupBy(x => x.produitid)
                        .Where(x => x.Sum(a => a.qte) > 0)
                        .Select(g => LigneTopProduit(g, totalttc, totalqte))
                        .OrderByDescending(x => ValeurPerformance(x, libperformance))
                        .Take(10)
                        .ToList();
                }
                pb.UpdateProgress(80d);

                Listedet2s = new ObservableCollection<synthesevente>(top10);
                // The remainder slice is the grid total minus the top ten. For example, grid
                // quantities summing to 120 with a top ten of 90 give an Autres slice of 30.
                decimal autresqte = Listedets.Sum(x => x.qte) - top10.Sum(x => x.qte);
                decimal autresttc = Listedets.Sum(x => x.totalttcnet) - top10.Sum(x => x.totalttcnet);
                // The Autres slice is always appended, even when there are ten or fewer items and
                // its values come to zero.
                Listedet2s.Add(new synthesevente { indicateurid = 0, indicateurlibelle = "Autres", reference = "Autres", qte = autresqte, totalttcnet = autresttc });
                series.DataSource = Listedet2s;
                // The series reads the same property name used for ranking, so the slices show the
                // chosen measure.
                series.ValueDataMember = libperformance;
                pb.UpdateProgress(90d);

                // For indicators other than product or article, the second chart shows the top ten
                // indicator rows, ranked through CleTri.
                if (!parproduit)
                {
                    List<synthesevente> top10indicateur = lignes.OrderByDescending(x => CleTri(x, libperformance)).Take(10).ToList();
                    Listedet3s = new ObservableCollection<synthesevente>(top10indicateur);
                    // Here the Autres slice is added only when there are more than ten rows,
                    // unlike the first pie.
                    if (lignes.Count > 10)
                    {
                        Listedet3s.Add(new synthesevente { indicateurid = 0, indicateurlibelle = "Autres", reference = "Autres", qte = lignes.Sum(x => x.qte) - top10indicateur.Sum(x => x.qte), totalttcnet = lignes.Sum(x => x.totalttcnet) - top10indicateur.Sum(x => x.totalttcnet) });
                    }
                    // The legend title follows the selected indicator label.
                    series2.DataSource = Listedet3s;
                    series2.ValueDataMember = libperformance;
                    legendtop2.Content = "Top 10 " + libindicateur;
                }
                else
                {
                    // In product or article mode, rayons are ranked by the chosen measure, and the
                    // two leading rayons each get a chart of their five best colours.
                    List<synthesevente> rayons = tickets.GroupBy(x => x.categoryid)
                        .Select(g => LigneRayonGraphique(g, totalttc, totalqte))
                        .OrderByDescending(x => ValeurPerformance(x, libperformance))
                        .ToList();
                    int id = 1;
                    foreach (synthesevente item in rayons)
                    {
                        // Only lines of the current rayon are grouped by colour, so each chart's
                        // slices add up to that rayon's sales, not the grand total.
                        IEnumerable<synthesevente> couleurs = tickets
                            .Where(x => x.categoryid == item.indicateurid)
                            .GroupBy(x => x.couleurid)
                            .Select(g => LigneCouleurRayon(g, totalttc, totalqte));
                        // Colours are ranked and cut to five before binding; DataSourceSorted
                        // below tells the series the data already comes in that order.
                        ObservableCollection<synthesevente> topcouleurs = new ObservableCollection<synthesevente>(couleurs.OrderByDescending(x => ValeurPerformance(x, libperformance)).Take(5).ToList());
                        // The first rayon fills the first chart and the second rayon the other
                        // one.
                        if (id == 1)
                        {
                            chartrayon1.CustomDrawSeriesPoint += Chartrayon1_CustomDrawSeriesPoint;
                            serierayon1.DataSource = topcouleurs;
                            serierayon1.ValueDataMember = libperformance;
                            serierayon1.DataSourceSorted = true;
                            chartrayon1.Titles.Clear();
                            chartrayon1.Titles.Add(new Title
                            {
                                Content = "Top 5 Couleurs " + item.indicateurlibelle,
                                HorizontalAlignment = System.Windows.HorizontalAlignment.Center
                            });
                        }
                        else
                        {
                            serierayon2.DataSource = topcouleurs;
                            serierayon2.ValueDataMember = libperformance;
                            serierayon2.DataSourceSorted = true;
                            chartrayon2.Titles.Clear();
                            chartrayon2.Titles.Add(new Title
                            {
                                Content = "Top 5 Couleurs " + item.indicateurlibelle,
                                HorizontalAlignment = System.Windows.HorizontalAlignment.Center
                            });
                        }
                        // The loop stops after the second rayon, so any further rayons are not
                        // charted.
                        if (id == 2)
                            break;
                        id++;
                    }
                }

                // The row at visible index 0 is focused and selected, so the view starts on the
                // top of the freshly sorted list.
                int rowhandle = gridControl.GetRowHandleByVisibleIndex(0);
                gridControl.View.FocusedRowHandle = rowhandle;
                gridControl.SelectItem(rowhandle);

                // The title is rebuilt from the current indicator label on each call.
                chartControl2.Titles.Clear();
                chartControl2.Titles.Add(new Title
                {
                    Content = "CA Ventes/" + libindicateur,
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Center
                });
                // The second chart and the rayon area are never shown together: one is visible
                // exactly when the other is collapsed.
                chartControl2.Visibility = parproduit ? Visibility.Collapsed : Visibility.Visible;
                gridrayon.Visibility = parproduit ? Visibility.Visible : Visibility.Collapsed;
                pb.UpdateProgress(100d);
            }
            catch (Exception ex)
            {
                // Any failure in querying, grouping or binding is reported only as its message,
                // and the rest of the refresh is skipped.
                DXMessageBox.Show(ex.Message);
            }
            // Closing sits after the try/catch so the dialog goes away both after a full run and
            // after an error has been shown.
            if (pb != null)
                pb.Close();
        }
    }
}
