/*
 * Builds the grouped sales summaries shown by this view from the ticket lines in
 * ListeDetCTicketView. One public method takes the measure to rank by: "qte" for quantity,
 * anything else for net sales. It regroups those lines by product and period, product and
 * discount, product alone, colour, size, site and salesperson. calibrationcourbe, read from view
 * state, decides whether the period grouping is by day or by month. Each grouping sums the
 * quantity and three totals, copies labels from the first line of its group, and replaces its
 * bound list with a new ObservableCollection built from the sorted result.
 */
#nullable disable
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Galvalia.Properties;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour syntheseventeView.xaml
    /// </summary>
    public partial class syntheseventeView : UserControl
    {


        /// <summary>
        /// Méthode de lignes ventes synthétiques
        /// </summary>
        /// <param name="libperformance"></param>
        public void listedetaillignesvente(string libperformance)
        {
            // Reset first so the detail list is empty when no case of the switch below matches.
            TTListeSynthMag = new ObservableCollection<synthesevente>();




            // Denominators for every pourcentage below; both sums are taken once over all lines,
            // so each grouping's shares add up against the same totals.
            var totalqte = ListeDetCTicketView.Sum(j => j.qte);
            // Despite its name, totalttc is the sum of totalttcnet, the same field the groupings
            // sum in net-sales mode. So in that mode, when totalttc is not zero, the shares of
            // every grouping that divides by it add up to 100. The gross totalttc of each group is
            // never used as a denominator here.
            var totalttc = ListeDetCTicketView.Sum(j => j.totalttcnet);
            

            /// DAY
            switch (calibrationcourbe)
            {
                // Values of calibrationcourbe other than 1 and 2 leave TTListeSynthMag empty.
                case 1:
                    // Daily view: one row per product and calendar day. Descriptive fields come
                    // from the first ticket line of the group, so if lines of one product differ
                    // (remise, prixttc) only the first one shows.
                    var Gilistedet = ListeDetCTicketView
                    .GroupBy(x => new { x.produitid, x.Date })
                                    .Select(x => new synthesevente
                                    {
                                        indicateurid = x.Key.produitid,
                                        indicateur2id = Convert.ToInt64(string.Format("{0}{1}{2}", x.Key.Date.Year, x.Key.Date.Month.ToString("00"), x.Key.Date.Day.ToString("00"))),
                                        indicateur2libelle = x.Key.Date.ToString("dd/MM/yyyy"),
                                        remise = x.FirstOrDefault().remise,
                                        indicateurlibelle = x.FirstOrDefault().libelle,
                                        fournisseurlibelle = x.FirstOrDefault().fournisseurlibelle,
                                        famillelibelle = x.FirstOrDefault().famillelibelle,
                                        sousfamillelibelle = x.FirstOrDefault().sousfamillelibelle,
                                        categorylibelle = x.FirstOrDefault().categorylibelle,
                                        category4libelle = x.FirstOrDefault().category4libelle,
                                        reference = x.FirstOrDefault().reference,
                                        barcode2 = x.FirstOrDefault().barcode,
                                        code = x.FirstOrDefault().code,
                                        qte = x.Sum(j => j.qte),
                                        prixttc = x.FirstOrDefault().prixttc,
                                        totalttc = x.Sum(j => j.totalttc),
                                        totalttcnet = x.Sum(j => j.totalttcnet),
                                        totalhtnet = x.Sum(j => j.totalhtnet),
                                        pourcentage = (libperformance == "qte" ? (totalqte != 0 ? (x.Sum(j => j.qte) / totalqte) * 100 : 0) : (totalttc != 0 ? (x.Sum(j => j.totalttcnet) / totalttc) * 100 : 0))
                                    });
                    // The second sort key is the dd/MM/yyyy text, so within a product the days
                    // order by day of month first, not by date.
                    Gilistedet = Gilistedet.OrderBy(x => x.indicateurlibelle).ThenBy(x => x.indicateur2libelle).ToList();
                    // Each daily row's indicateur2id packs the date as yyyyMMdd. For 5 March 2024
                    // the text "20240305" becomes the number 20240305, and indicateur2libelle is
                    // "05/03/2024". These ids rise with the date, so they give calendar order
                    // where the text label does not. ToList materialises the list before the
                    // collection copies it.
                    TTListeSynthMag = new ObservableCollection<synthesevente>(Gilistedet);
                    break;
                // In this case indicateur2id is built month first. For March 2024 the pattern
                // "{1}{0}" gives "032024", which Convert.ToInt64 reads as 32024, and the label is
                // "03-2024". Because the month leads, these ids do not rise with the date: October
                // 2023 gives 102023, which is larger than March 2024's 32024.
                case 2:

                    // Monthly view: one row per product and calendar month, taking year and month
                    // from Dt rather than Date.
                    var Gilistedetmois = ListeDetCTicketView
                .GroupBy(x => new { x.produitid, x.Dt.Year, x.Dt.Month })
                    .Select(x => new synthesevente
                    {
                        indicateurid = x.Key.produitid,
                        indicateur2id = Convert.ToInt64(string.Format("{1}{0}", x.Key.Year,x.Key.Month.ToString("00"))),
                        indicateur2libelle = string.Format("{1}-{0}", x.Key.Year, x.Key.Month.ToString("00")),
                        remise = x.FirstOrDefault().remise,
                        indicateurlibelle = x.FirstOrDefault().libelle,
                        fournisseurlibelle = x.FirstOrDefault().fournisseurlibelle,
                        famillelibelle = x.FirstOrDefault().famillelibelle,
                        sousfamillelibelle = x.FirstOrDefault().sousfamillelibelle,
                        categorylibelle = x.FirstOrDefault().categorylibelle,
                        category4libelle = x.FirstOrDefault().category4libelle,
                        reference = x.FirstOrDefault().reference,
                        barcode2 = x.FirstOrDefault().barcode,
                        code = x.FirstOrDefault().code,
                        qte = x.Sum(j => j.qte),
                        prixttc = x.FirstOrDefault().prixttc,
                        totalttc = x.Sum(j => j.totalttc),
                        totalttcnet = x.Sum(j => j.totalttcnet),
                        totalhtnet = x.Sum(j => j.totalhtnet),
                        pourcentage = (libperformance == "qte" ? (totalqte != 0 ? (x.Sum(j => j.qte) / totalqte) * 100 : 0) : (totalttc != 0 ? (x.Sum(j => j.totalttcnet) / totalttc) * 100 : 0))
                    });

                    // Sorted by product name, then by the "MM-yyyy" label as text, so within a
                    // product the months of different years interleave: "01-2024" comes before
                    // "02-2023".
                    Gilistedetmois = Gilistedetmois.OrderBy(x => x.indicateurlibelle).ThenBy(x => x.indicateur2libelle).ToList();
                    // Only one of the two period groupings runs per call. TTListeSynthMag
                    // therefore holds either daily or monthly rows, and the format of its
                    // indicateur2id follows whichever case ran.
                    TTListeSynthMag = new ObservableCollection<synthesevente>(Gilistedetmois);


                    break;

            }

            // Built on every call, whatever calibrationcourbe is: one row per product and discount
            // rate, so a product sold at several rates gets several rows.
            var Gilistedettaux = ListeDetCTicketView
                .GroupBy(x => new { x.produitid, x.remise })
                    .Select(x => new synthesevente
                    {
                        indicateurid = x.Key.produitid,
                        indicateur2id = 0,
                        indicateur2libelle = string.Format("{1} {0}", "%", x.Key.remise.ToString("0.##")),
                        remise = x.FirstOrDefault().remise,
                        indicateurlibelle = x.FirstOrDefault().libelle,
                        fournisseurlibelle = x.FirstOrDefault().fournisseurlibelle,
                        famillelibelle = x.FirstOrDefault().famillelibelle,
                        sousfamillelibelle = x.FirstOrDefault().sousfamillelibelle,
                        categorylibelle = x.FirstOrDefault().categorylibelle,
                        category4libelle = x.FirstOrDefault().category4libelle,
                        reference = x.FirstOrDefault().reference,
                        barcode2 = x.FirstOrDefault().barcode,
                        code = x.FirstOrDefault().code,
                        qte = x.Sum(j => j.qte),
                        prixttc = x.FirstOrDefault().prixttc,
                        totalttc = x.Sum(j => j.totalttc),
                        totalttcnet = x.Sum(j => j.totalttcnet),
                        totalhtnet = x.Sum(j => j.totalhtnet),
                        pourcentage = (libperformance == "qte" ? (totalqte != 0 ? (x.Sum(j => j.qte) / totalqte) * 100 : 0) : (totalttc != 0 ? (x.Sum(j => j.totalttcnet) / totalttc) * 100 : 0))
                    });


            // The discount label is remise written with at most two decimals, then a space and
            // "%". Remise 12.5 gives "12.5 %" under a culture with a dot separator and "12,5 %"
            // under one with a comma, and 10 gives "10 %". Sorting on this text puts "10 %" before
            // "5 %" for the same product.
            Gilistedettaux = Gilistedettaux.OrderBy(x => x.indicateurlibelle).ThenBy(x => x.indicateur2libelle).ToList();
            // Every row here has indicateur2id 0, so within a product only indicateur2libelle and
            // remise tell the discount rows apart.
            TTListeSynthMagTaux = new ObservableCollection<synthesevente>(Gilistedettaux);

            // Per-product totals over all lines, with no period or discount key. indicateur2id and
            // indicateur2libelle are not set here and keep whatever defaults synthesevente gives
            // them.
            var Gilistetop10 = ListeDetCTicketView
                           .GroupBy(x => x.produitid)
                               .Select(x => new synthesevente
                               {
                                   indicateurid = x.Key,
                                   remise = x.FirstOrDefault().remise,
                                   indicateurlibelle = x.FirstOrDefault().libelle,
                                   fournisseurlibelle = x.FirstOrDefault().fournisseurlibelle,
                                   famillelibelle = x.FirstOrDefault().famillelibelle,
                                   sousfamillelibelle = x.FirstOrDefault().sousfamillelibelle,
                                   categorylibelle = x.FirstOrDefault().categorylibelle,
                                   category4libelle = x.FirstOrDefault().category4libelle,
                                   reference = x.FirstOrDefault().reference,
                                   barcode2 = x.FirstOrDefault().barcode,
                                   code = x.FirstOrDefault().code,
                                   qte = x.Sum(j => j.qte),
                                   prixttc = x.FirstOrDefault().prixttc,
                                   totalttc = x.Sum(j => j.totalttc),
                                   totalttcnet = x.Sum(j => j.totalttcnet),
                                   totalhtnet = x.Sum(j => j.totalhtnet),
                                   pourcentage = (libperformance == "qte" ? (totalqte != 0 ? (x.Sum(j => j.qte) / totalqte) * 100 : 0) : (totalttc != 0 ? (x.Sum(j => j.totalttcnet) / totalttc) * 100 : 0))
                               });

            // Every product is kept, sorted by quantity when libperformance is "qte" and by net
            // sales otherwise; TTListe10Mag receives the whole ranking.
            Gilistetop10 = Gilistetop10.OrderByDescending(x => ((libperformance == "qte" ? x.qte : x.totalttcnet))).ToList();
            TTListe10Mag = new ObservableCollection<synthesevente>(Gilistetop10);
            #region COULEURS


            // Colours are grouped by couleurid alone, so the same colour on different products
            // adds into one row. The label is the couleurlibelle of the first line met in that
            // group, and the product fields stay unset.
            var Gilistedetcouleurs = ListeDetCTicketView
        .GroupBy(x => x.couleurid)
            .Select(x => new synthesevente
            {
                indicateurid = x.Key,
                indicateurlibelle = x.FirstOrDefault().couleurlibelle,
                qte = x.Sum(j => j.qte),
                totalttc = x.Sum(j => j.totalttc),
                totalttcnet = x.Sum(j => j.totalttcnet),
                totalhtnet = x.Sum(j => j.totalhtnet),
                pourcentage = totalttc > 0 ? x.Sum(j => j.totalttcnet) / totalttc * 100 : 0,
            });

            // Colour shares always divide net sales by totalttc, whatever libperformance is, and
            // fall to 0 when totalttc is not positive; only the sort order follows libperformance.
            Gilistedetcouleurs = Gilistedetcouleurs.OrderByDescending(x => ((libperformance == "qte" ? x.qte : x.totalttcnet))).ToList();
            // In quantity mode the colours are ranked by qte while pourcentage still measures net
            // sales, so the share column need not fall steadily down the list.
            TTListeSynthMagCouleur = new ObservableCollection<synthesevente>(Gilistedetcouleurs);
            #endregion

            #region TAILLES


            // Sizes follow the colour pattern: one row per tailleid across all products, labelled
            // with the taillelibelle of the group's first line.
            var Gilistedettailles = ListeDetCTicketView
        .GroupBy(x => x.tailleid)
            .Select(x => new synthesevente
            {
                indicateurid = x.Key,
                indicateurlibelle = x.FirstOrDefault().taillelibelle,
                qte = x.Sum(j => j.qte),
                totalttc = x.Sum(j => j.totalttc),
                totalttcnet = x.Sum(j => j.totalttcnet),
                totalhtnet = x.Sum(j => j.totalhtnet),
                pourcentage = totalttc > 0 ? x.Sum(j => j.totalttcnet) / totalttc * 100 : 0,
            });

            // Same rule as colours: share of net sales over totalttc, 0 when totalttc is not
            // positive.
            Gilistedettailles = Gilistedettailles.OrderByDescending(x => ((libperformance == "qte" ? x.qte : x.totalttcnet))).ToList();
            TTListeSynthMagTaille = new ObservableCollection<synthesevente>(Gilistedettailles);
            #endregion


            #region MAGASIN


            // Sites are grouped by siteid and labelled with the sitelibelle of the first line.
            // Unlike colours and sizes, the share here follows libperformance and tests the total
            // with != 0. A negative total therefore still produces a share, whose sign depends on
            // both the group's sum and the total.
            var Glistedetsite = ListeDetCTicketView
        .GroupBy(x => x.siteid)
            .Select(x => new synthesevente
            {
                indicateurid = x.Key,
                indicateurlibelle = x.FirstOrDefault().sitelibelle,
                qte = x.Sum(j => j.qte),
                totalttc = x.Sum(j => j.totalttc),
                totalttcnet = x.Sum(j => j.totalttcnet),
                totalhtnet = x.Sum(j => j.totalhtnet),
                pourcentage = libperformance == "qte" ? (totalqte != 0 ? (x.Sum(j => j.qte) / totalqte) * 100 : 0) : (totalttc != 0 ? (x.Sum(j => j.totalttcnet) / totalttc) * 100 : 0),
            });

            Glistedetsite = Glistedetsite.OrderByDescending(x => ((libperformance == "qte" ? x.qte : x.totalttcnet))).ToList();
            // Sites and salespeople are ranked by the same sum that pourcentage measures, so when
            // the total is positive the share column falls as the list goes down.
            TTListeSynthMagSite = new ObservableCollection<synthesevente>(Glistedetsite);
            #endregion

            #region COMMERCIAUX


            // commercialid is nullable. All lines without a salesperson fall into one group whose
            // null key becomes indicateurid 0, labelled with the commercial text of that group's
            // first line.
            var Glistedetcommerciaux = ListeDetCTicketView
        .GroupBy(x => x.commercialid)
            .Select(x => new synthesevente
            {
                indicateurid = x.Key ?? 0,
                indicateurlibelle = x.FirstOrDefault().commercial,
                qte = x.Sum(j => j.qte),
                totalttc = x.Sum(j => j.totalttc),
                totalttcnet = x.Sum(j => j.totalttcnet),
                totalhtnet = x.Sum(j => j.totalhtnet),
                pourcentage = libperformance == "qte" ? (totalqte != 0 ? (x.Sum(j => j.qte) / totalqte) * 100 : 0) : (totalttc != 0 ? (x.Sum(j => j.totalttcnet) / totalttc) * 100 : 0),
            });

            Glistedetcommerciaux = Glistedetcommerciaux.OrderByDescending(x => ((libperformance == "qte" ? x.qte : x.totalttcnet))).ToList();
            // The id 0 row for lines without a salesperson is ranked with the others by its own
            // totals, so it can appear anywhere in the list, including first.
            TTListeSynthMagCommerciaux = new ObservableCollection<synthesevente>(Glistedetcommerciaux);
            #endregion
        }

    }
}
