/*
 * Turns sales-ticket detail rows into synthesevente summary rows, where each input group holds one
 * product paired with one second dimension: site, supplier, category, category4, sub-family or
 * family. The caller sets a SyntheseBuilder's libperformance, totalqte and totalttc first, then
 * passes each group to the matching Par method. These fields are read on every call, so changing
 * them between calls changes the percentages of later rows. Each method sums quantity and amounts
 * over the whole group, copies labels, price and discount from the group's first row, and computes
 * the group's share of the chosen total.
 */
#pragma warning disable CS8625

using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Galvalia.Model;
using Syncfusion.UI.Xaml.ScrollAxis;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour syntheseventeview.xaml
    /// </summary>
    public partial class syntheseventeView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Composite grouping keys. Records compare by value, so rows with the same product and the
        /// same second id land in one group when a record is used as a GroupBy key.
        /// </summary>
        private sealed record ProduitSiteKey(long produitid, int siteid);
        /// <summary>
        /// fournisseurid is nullable, so rows without a supplier form their own group for each
        /// product, separate from a supplier whose id is 0.
        /// </summary>
        private sealed record ProduitFournisseurKey(long produitid, long? fournisseurid);
        private sealed record ProduitCategoryKey(long produitid, int? categoryid);
        private sealed record ProduitCategory4Key(long produitid, int? category4id);
        private sealed record ProduitSousFamilleKey(long produitid, int sousfamilleid);
        private sealed record ProduitFamilleKey(long produitid, int familleid);

        private sealed partial class SyntheseBuilder
        {
            /// <summary>
            /// Chooses the percentage basis. Only the exact, case-sensitive string "qte" selects
            /// quantities; any other value, null included, selects net TTC amounts.
            /// </summary>
            public string libperformance;
            /// <summary>
            /// Divisor for the "qte" percentage; zero gives 0. Example: a
            /// group selling 15 out of a totalqte of 60 gives 15 / 60 * 100 = 25.
            /// </summary>
            public decimal totalqte;
            /// <summary>
            /// Divisor for the non-"qte" percentage, compared against each group's totalttcnet sum,
            /// so it must be the net total for the percentages to add up to 100. Zero gives 0.
            /// </summary>
            public decimal totalttc;

            /// <summary>
            /// Builds the per-site row: indicateur2id and indicateur2libelle carry the site, and
            /// the other label fields keep the product's full classification.
            /// </summary>
            internal synthesevente ParProduitSite(IGrouping<ProduitSiteKey, statdetcticketview> x)
            {
                // Groups produced by GroupBy are never empty, so FirstOrDefault yields the group's
                // first row. Labels, reference, barcode, prixttc and remise come from that row
                // alone, so if rows disagree the first one wins, while qte and the three totals
                // are summed over all rows. Example with libperformance "montant", totalttc 200
                // and rows whose totalttcnet is 30 and 20: pourcentage = 50 / 200 * 100 = 25.
                return new synthesevente()
                {
                    indicateurid = x.Key.produitid,
                    indicateur2id = x.Key.siteid,
                    remise = x.FirstOrDefault().remise,
                    indicateurlibelle = x.FirstOrDefault().libelle,
                    indicateur2libelle = x.FirstOrDefault().sitelibelle,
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
                    pourcentage = (this.libperformance == "qte" ? (this.totalqte != 0 ? (x.Sum(j => j.qte) / this.totalqte) * 100 : 0) : (this.totalttc != 0 ? (x.Sum(j => j.totalttcnet) / this.totalttc) * 100 : 0))
                };
            }
            /// <summary>
            /// Builds the per-supplier row. A null supplier id is written as 0 in indicateur2id, so
            /// in the output it looks the same as a supplier with id 0, although the key kept the
            /// two apart.
            /// </summary>
            internal synthesevente ParProduitFournisseur(IGrouping<ProduitFournisseurKey, statdetcticketview> x)
            {
                // Identical to ParProduitSite except for indicateur2id and indicateur2libelle,
                // which come from the supplier. The percentage expression matches across all six
                // methods, so rows built by different groupings use the same basis.
                return new synthesevente() { indicateurid = x.Key.produitid, indicateur2id = x.Key.fournisseurid ?? 0, remise = x.FirstOrDefault().remise, indicateurlibelle = x.FirstOrDefault().libelle, indicateur2libelle = x.FirstOrDefault().fournisseurlibelle, fournisseurlibelle = x.FirstOrDefault().fournisseurlibelle, famillelibelle = x.FirstOrDefault().famillelibelle, sousfamillelibelle = x.FirstOrDefault().sousfamillelibelle, categorylibelle = x.FirstOrDefault().categorylibelle, category4libelle = x.FirstOrDefault().category4libelle, reference = x.FirstOrDefault().reference, barcode2 = x.FirstOrDefault().barcode, code = x.FirstOrDefault().code, qte = x.Sum(j => j.qte), prixttc = x.FirstOrDefault().prixttc, totalttc = x.Sum(j => j.totalttc), totalttcnet = x.Sum(j => j.totalttcnet), totalhtnet = x.Sum(j => j.totalhtnet), pourcentage = (this.libperformance == "qte" ? (this.totalqte != 0 ? (x.Sum(j => j.qte) / this.totalqte) * 100 : 0) : (this.totalttc != 0 ? (x.Sum(j => j.totalttcnet) / this.totalttc) * 100 : 0)) };
            }
            /// <summary>
            /// Builds the per-category row. A null categoryid is reported as 0 in indicateur2id.
            /// </summary>
            internal synthesevente ParProduitCategory(IGrouping<ProduitCategoryKey, statdetcticketview> x)
            {
                // indicateur2libelle is the category label taken from the first row.
                // categorylibelle repeats the same value, so both columns agree in this grouping.
                return new synthesevente() { indicateurid = x.Key.produitid, indicateur2id = x.Key.categoryid ?? 0, remise = x.FirstOrDefault().remise, indicateurlibelle = x.FirstOrDefault().libelle, indicateur2libelle = x.FirstOrDefault().categorylibelle, fournisseurlibelle = x.FirstOrDefault().fournisseurlibelle, famillelibelle = x.FirstOrDefault().famillelibelle, sousfamillelibelle = x.FirstOrDefault().sousfamillelibelle, categorylibelle = x.FirstOrDefault().categorylibelle, category4libelle = x.FirstOrDefault().category4libelle, reference = x.FirstOrDefault().reference, barcode2 = x.FirstOrDefault().barcode, code = x.FirstOrDefault().code, qte = x.Sum(j => j.qte), prixttc = x.FirstOrDefault().prixttc, totalttc = x.Sum(j => j.totalttc), totalttcnet = x.Sum(j => j.totalttcnet), totalhtnet = x.Sum(j => j.totalhtnet), pourcentage = (this.libperformance == "qte" ? (this.totalqte != 0 ? (x.Sum(j => j.qte) / this.totalqte) * 100 : 0) : (this.totalttc != 0 ? (x.Sum(j => j.totalttcnet) / this.totalttc) * 100 : 0)) };
            }
            /// <summary>
            /// Builds the per-category4 row. A null category4id is reported as 0, in the same way
            /// as the category and supplier groupings.
            /// </summary>
            internal synthesevente ParProduitCategory4(IGrouping<ProduitCategory4Key, statdetcticketview> x)
            {
                // Only indicateur2id and indicateur2libelle differ from the other projections.
                // Both are taken from the category4 fields.
                return new synthesevente() { indicateurid = x.Key.produitid, indicateur2id = x.Key.category4id ?? 0, remise = x.FirstOrDefault().remise, indicateurlibelle = x.FirstOrDefault().libelle, indicateur2libelle = x.FirstOrDefault().category4libelle, fournisseurlibelle = x.FirstOrDefault().fournisseurlibelle, famillelibelle = x.FirstOrDefault().famillelibelle, sousfamillelibelle = x.FirstOrDefault().sousfamillelibelle, categorylibelle = x.FirstOrDefault().categorylibelle, category4libelle = x.FirstOrDefault().category4libelle, reference = x.FirstOrDefault().reference, barcode2 = x.FirstOrDefault().barcode, code = x.FirstOrDefault().code, qte = x.Sum(j => j.qte), prixttc = x.FirstOrDefault().prixttc, totalttc = x.Sum(j => j.totalttc), totalttcnet = x.Sum(j => j.totalttcnet), totalhtnet = x.Sum(j => j.totalhtnet), pourcentage = (this.libperformance == "qte" ? (this.totalqte != 0 ? (x.Sum(j => j.qte) / this.totalqte) * 100 : 0) : (this.totalttc != 0 ? (x.Sum(j => j.totalttcnet) / this.totalttc) * 100 : 0)) };
            }
            /// <summary>
            /// Builds the per-sub-family row. sousfamilleid is not nullable, so it is copied into
            /// indicateur2id without any fallback.
            /// </summary>
            internal synthesevente ParProduitSousFamille(IGrouping<ProduitSousFamilleKey, statdetcticketview> x)
            {
                // The second indicator shows the sub-family label, which also fills
                // sousfamillelibelle. Sums and the percentage follow the same rules as the site
                // projection.
                return new synthesevente()
                {
                    indicateurid = x.Key.produitid,
                    indicateur2id = x.Key.sousfamilleid,
                    remise = x.FirstOrDefault().remise,
                    indicateurlibelle = x.FirstOrDefault().libelle,
                    indicateur2libelle = x.FirstOrDefault().sousfamillelibelle,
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
                    pourcentage = (this.libperformance == "qte" ? (this.totalqte != 0 ? (x.Sum(j => j.qte) / this.totalqte) * 100 : 0) : (this.totalttc != 0 ? (x.Sum(j => j.totalttcnet) / this.totalttc) * 100 : 0))
                };
            }
            /// <summary>
            /// Builds the per-family row. familleid is not nullable and is copied as it stands into
            /// indicateur2id.
            /// </summary>
            internal synthesevente ParProduitFamille(IGrouping<ProduitFamilleKey, statdetcticketview> x)
            {
                // Worked quantity case: with libperformance "qte", totalqte 60 and two rows of qte
                // 12 and 3, qte becomes 15 and pourcentage becomes 15 / 60 * 100 = 25. If totalqte
                // is 0, pourcentage is 0 instead of a division error.
                return new synthesevente()
                {
                    indicateurid = x.Key.produitid,
                    indicateur2id = x.Key.familleid,
                    remise = x.FirstOrDefault().remise,
                    indicateurlibelle = x.FirstOrDefault().libelle,
                    indicateur2libelle = x.FirstOrDefault().famillelibelle,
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
                    pourcentage = (this.libperformance == "qte" ? (this.totalqte != 0 ? (x.Sum(j => j.qte) / this.totalqte) * 100 : 0) : (this.totalttc != 0 ? (x.Sum(j => j.totalttcnet) / this.totalttc) * 100 : 0))
                };
            }
        }
    }
}
