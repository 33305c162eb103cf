/*
 * Turns grouped sales ticket lines (statdetcticketview) into synthesevente summary rows, one per
 * week, month, discount rate, product, product variant, category, color, product and site, or
 * product and supplier. Each Build method sums qte, totalttc, totalttcnet and totalhtnet over its
 * group and copies descriptive fields from the group's first line. The nested epi class holds
 * shared state: libperformance, totalqte and totalttc must be set before any Build or SortValue
 * call, because the percentage and the sort measure both depend on them. CategoryFilterScope holds
 * one summary row and tests ticket lines against its indicateurid.
 */
using Galvalia.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Syncfusion.Data;
using Syncfusion.PivotAnalysis.Base;
using Syncfusion.UI.Xaml.Grid;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour syntheseventeView.xaml
    /// </summary>
    public partial class syntheseventeView : UserControl, INotifyPropertyChanged
    {
        private sealed partial class epi
        {
            /// <summary>
            /// The group key is the week number, and the label joins the literal text and that
            /// number.
            /// </summary>
            internal synthesevente BuildWeek(IGrouping<int, statdetcticketview> x)
            {
                // pourcentage is this group's share of totalqte when libperformance is "qte". Any
                // other value uses the share of totalttc instead. A zero total gives 0.
                return new synthesevente()
                {
                    indicateurid = x.Key,
                    indicateurlibelle = string.Format("{0} {1}", "Semaine ", x.Key),
                    qte = x.Sum(j => j.qte),
                    totalttc = x.Sum(j => j.totalttc),
                    totalttcnet = x.Sum(j => j.totalttcnet),
                    totalhtnet = x.Sum(j => j.totalhtnet),
                    pourcentage = libperformance == "qte"
                        ? (totalqte != 0m ? x.Sum(j => j.qte) / totalqte * 100m : 0m)
                        : (totalttc != 0m ? x.Sum(j => j.totalttcnet) / totalttc * 100m : 0m)
                };
            }

            /// <summary>
            /// indicateurid is the two-digit month followed by the year, parsed as a long, so the
            /// leading zero of months 1 to 9 is lost. Numeric order of these ids follows the month
            /// first and the year second. The label shows the same parts with a dash, month first.
            /// </summary>
            internal synthesevente BuildMonth(IGrouping<(int Year, int Month), statdetcticketview> x)
            {
                return new synthesevente()
                {
                    indicateurid = Convert.ToInt64(string.Format("{1}{0}", x.Key.Year, x.Key.Month.ToString("00"))),
                    indicateurlibelle = string.Format("{1}-{0}", x.Key.Year, x.Key.Month.ToString("00")),
                    qte = x.Sum(j => j.qte),
                    totalttc = x.Sum(j => j.totalttc),
                    totalttcnet = x.Sum(j => j.totalttcnet),
                    totalhtnet = x.Sum(j => j.totalhtnet),
                    pourcentage = libperformance == "qte"
                        ? (totalqte != 0m ? x.Sum(j => j.qte) / totalqte * 100m : 0m)
                        : (totalttc != 0m ? x.Sum(j => j.totalttcnet) / totalttc * 100m : 0m)
                };
            }

            /// <summary>
            /// The key is a discount rate, formatted with at most two decimals and followed by "
            /// %", so 12.5 gives "12.5 %" and 10 gives "10 %" under a culture that uses a period as
            /// the decimal separator. indicateurid is always 0, so the rows differ only by their
            /// label. Worked percentage in "qte" mode: a group with qte 15 and totalqte 60 gives 15
            /// / 60 * 100 = 25.
            /// </summary>
            internal synthesevente BuildRemise(IGrouping<decimal, statdetcticketview> x)
            {
                return new synthesevente()
                {
                    indicateurid = 0L,
                    indicateurlibelle = string.Format("{1} {0}", "%", x.Key.ToString("0.##")),
                    qte = x.Sum(j => j.qte),
                    totalttc = x.Sum(j => j.totalttc),
                    totalttcnet = x.Sum(j => j.totalttcnet),
                    totalhtnet = x.Sum(j => j.totalhtnet),
                    pourcentage = libperformance == "qte"
                        ? (totalqte != 0m ? x.Sum(j => j.qte) / totalqte * 100m : 0m)
                        : (totalttc != 0m ? x.Sum(j => j.totalttcnet) / totalttc * 100m : 0m)
                };
            }

            /// <summary>
            /// Picks the measure to sort on: qte when libperformance is "qte", otherwise
            /// totalttcnet. That is also the numerator of pourcentage, so a ranking by this value
            /// matches a ranking by percentage.
            /// </summary>
            internal decimal PeriodSortValue(synthesevente x)
            {
                return libperformance == "qte" ? x.qte : x.totalttcnet;
            }

            /// <summary>
            /// Same choice of measure as the period sort, applied to discount-rate rows.
            /// </summary>
            internal decimal RemiseSortValue(synthesevente x)
            {
                return libperformance == "qte" ? x.qte : x.totalttcnet;
            }

            /// <summary>
            /// Groups produced by GroupBy always hold at least one line, so first is never null
            /// here. Label, size, color and their ids come from the first line only, which assumes
            /// every line with this key shares them. The reference joins reference, color label and
            /// size label with spaces, for example "R1 Bleu M".
            /// </summary>
            internal synthesevente BuildProductDetail(IGrouping<long, statdetcticketview> x)
            {
                statdetcticketview first = x.FirstOrDefault();
                return new synthesevente()
                {
                    indicateurid = x.Key,
                    indicateurlibelle = first.libelle,
                    reference = string.Format("{0} {1} {2}", first.reference, first.couleurlibelle, first.taillelibelle),
                    taillelibelle = first.taillelibelle,
                    couleurlibelle = first.couleurlibelle,
                    tailleid = first.tailleid,
                    couleurid = first.couleurid,
                    qte = x.Sum(j => j.qte),
                    totalttc = x.Sum(j => j.totalttc),
                    totalttcnet = x.Sum(j => j.totalttcnet),
                    totalhtnet = x.Sum(j => j.totalhtnet),
                    pourcentage = libperformance == "qte"
                        ? (totalqte != 0m ? x.Sum(j => j.qte) / totalqte * 100m : 0m)
                        : (totalttc != 0m ? x.Sum(j => j.totalttcnet) / totalttc * 100m : 0m)
                };
            }

            /// <summary>
            /// Same measure choice as the other sort helpers, for product-variant rows.
            /// </summary>
            internal decimal ProductDetailSortValue(synthesevente x)
            {
                return libperformance == "qte" ? x.qte : x.totalttcnet;
            }

            /// <summary>
            /// Unlike the variant builder, no color or size is copied, so all lines sharing this
            /// key merge into one row whatever their variant.
            /// </summary>
            internal synthesevente BuildProduct(IGrouping<long, statdetcticketview> x)
            {
                statdetcticketview first = x.FirstOrDefault();
                return new synthesevente()
                {
                    indicateurid = x.Key,
                    indicateurlibelle = first.libelle,
                    reference = first.reference,
                    qte = x.Sum(j => j.qte),
                    totalttc = x.Sum(j => j.totalttc),
                    totalttcnet = x.Sum(j => j.totalttcnet),
                    totalhtnet = x.Sum(j => j.totalhtnet),
                    pourcentage = libperformance == "qte"
                        ? (totalqte != 0m ? x.Sum(j => j.qte) / totalqte * 100m : 0m)
                        : (totalttc != 0m ? x.Sum(j => j.totalttcnet) / totalttc * 100m : 0m)
                };
            }

            /// <summary>
            /// Same measure choice as the other sort helpers, for product rows.
            /// </summary>
            internal decimal ProductSortValue(synthesevente x)
            {
                return libperformance == "qte" ? x.qte : x.totalttcnet;
            }

            /// <summary>
            /// The argument is not read; every row gets the current libperformance value.
            /// </summary>
            internal string PerformanceLabel(synthesevente x)
            {
                return libperformance;
            }

            /// <summary>
            /// A null category key becomes id 0, and the label is taken from the group's first
            /// line.
            /// </summary>
            internal synthesevente BuildCategory(IGrouping<int?, statdetcticketview> x)
            {
                synthesevente result = new synthesevente();
                result.indicateurid = x.Key ?? 0L;
                result.indicateurlibelle = x.FirstOrDefault().categorylibelle;
                result.qte = x.Sum(j => j.qte);
                result.totalttc = x.Sum(j => j.totalttc);
                result.totalttcnet = x.Sum(j => j.totalttcnet);
                result.totalhtnet = x.Sum(j => j.totalhtnet);
                result.pourcentage = libperformance == "qte"
                    ? (totalqte != 0m ? x.Sum(j => j.qte) / totalqte * 100m : 0m)
                    : (totalttc != 0m ? x.Sum(j => j.totalttcnet) / totalttc * 100m : 0m);
                return result;
            }

            /// <summary>
            /// Same measure choice as the other sort helpers, for category rows.
            /// </summary>
            internal decimal CategorySortValue(synthesevente x)
            {
                return libperformance == "qte" ? x.qte : x.totalttcnet;
            }

            /// <summary>
            /// The key is the color id, and the label is the first line's color label.
            /// </summary>
            internal synthesevente BuildColor(IGrouping<int, statdetcticketview> x)
            {
                synthesevente result = new synthesevente();
                result.indicateurid = x.Key;
                result.indicateurlibelle = x.FirstOrDefault().couleurlibelle;
                result.qte = x.Sum(j => j.qte);
                result.totalttc = x.Sum(j => j.totalttc);
                result.totalttcnet = x.Sum(j => j.totalttcnet);
                result.totalhtnet = x.Sum(j => j.totalhtnet);
                result.pourcentage = libperformance == "qte"
                    ? (totalqte != 0m ? x.Sum(j => j.qte) / totalqte * 100m : 0m)
                    : (totalttc != 0m ? x.Sum(j => j.totalttcnet) / totalttc * 100m : 0m);
                return result;
            }

            /// <summary>
            /// Same measure choice as the other sort helpers, for color rows.
            /// </summary>
            internal decimal ColorSortValue(synthesevente x)
            {
                return libperformance == "qte" ? x.qte : x.totalttcnet;
            }
        }

        /// <summary>
        /// Holds one summary row so its id can be captured by a filter over ticket lines. item must
        /// be assigned before MatchesCategory is called.
        /// </summary>
        private sealed class CategoryFilterScope
        {
            public synthesevente item;

            /// <summary>
            /// A line matches when its categoryid equals the summary row's indicateurid.
            /// </summary>
            internal bool MatchesCategory(statdetcticketview x)
            {
                return x.categoryid == item.indicateurid;
            }
        }

        private sealed partial class epi
        {
            public List<long> disprodid;
            /// <summary>
            /// Selects the measure: the exact value "qte" switches percentages and sorting to
            /// quantities, and any other value uses net TTC amounts.
            /// </summary>
            public string libperformance;
            /// <summary>
            /// Denominator for percentages in "qte" mode; zero makes every percentage 0 instead of
            /// dividing by zero.
            /// </summary>
            public decimal totalqte;
            /// <summary>
            /// Denominator for percentages in any mode other than "qte"; zero also yields 0.
            /// </summary>
            public decimal totalttc;
            public bool issite;
            public List<int> distsiteid;

            /// <summary>
            /// The key pairs a product with a site, so one product sold at two sites gives two
            /// rows, with the site id and label in the second indicator. remise and prixttc come
            /// from the first line only, so differing values within the group are not reflected.
            /// The ticket barcode is copied into barcode2.
            /// </summary>
            internal synthesevente BuildProductSite(IGrouping<(long produitid, int siteid), statdetcticketview> x)
            {
                statdetcticketview first = x.FirstOrDefault();
                return new synthesevente()
                {
                    indicateurid = x.Key.produitid,
                    indicateur2id = x.Key.siteid,
                    remise = first.remise,
                    indicateurlibelle = first.libelle,
                    indicateur2libelle = first.sitelibelle,
                    fournisseurlibelle = first.fournisseurlibelle,
                    famillelibelle = first.famillelibelle,
                    sousfamillelibelle = first.sousfamillelibelle,
                    categorylibelle = first.categorylibelle,
                    category4libelle = first.category4libelle,
                    reference = first.reference,
                    barcode2 = first.barcode,
                    code = first.code,
                    qte = x.Sum(j => j.qte),
                    prixttc = first.prixttc,
                    totalttc = x.Sum(j => j.totalttc),
                    totalttcnet = x.Sum(j => j.totalttcnet),
                    totalhtnet = x.Sum(j => j.totalhtnet),
                    pourcentage = libperformance == "qte"
                        ? (totalqte != 0m ? x.Sum(j => j.qte) / totalqte * 100m : 0m)
                        : (totalttc != 0m ? x.Sum(j => j.totalttcnet) / totalttc * 100m : 0m)
                };
            }

            /// <summary>
            /// A null supplier key becomes 0 in indicateur2id, and the supplier label fills both
            /// indicateur2libelle and fournisseurlibelle. All other non-summed fields come from the
            /// group's first line, as in the product-and-site builder.
            /// </summary>
            internal synthesevente BuildProductSupplier(IGrouping<(long produitid, long? fournisseurid), statdetcticketview> x)
            {
                statdetcticketview first = x.FirstOrDefault();
                synthesevente result = new synthesevente() { indicateurid = x.Key.produitid };
                result.indicateur2id = x.Key.fournisseurid ?? 0L;
                result.remise = first.remise;
                result.indicateurlibelle = first.libelle;
                result.indicateur2libelle = first.fournisseurlibelle;
                result.fournisseurlibelle = first.fournisseurlibelle;
                result.famillelibelle = first.famillelibelle;
                result.sousfamillelibelle = first.sousfamillelibelle;
                result.categorylibelle = first.categorylibelle;
                result.category4libelle = first.category4libelle;
                result.reference = first.reference;
                result.barcode2 = first.barcode;
                result.code = first.code;
                result.qte = x.Sum(j => j.qte);
                result.prixttc = first.prixttc;
                result.totalttc = x.Sum(j => j.totalttc);
                result.totalttcnet = x.Sum(j => j.totalttcnet);
                result.totalhtnet = x.Sum(j => j.totalhtnet);
                result.pourcentage = libperformance == "qte"
                    ? (totalqte != 0m ? x.Sum(j => j.qte) / totalqte * 100m : 0m)
                    : (totalttc != 0m ? x.Sum(j => j.totalttcnet) / totalttc * 100m : 0m);
                return result;
            }
        }
    }
}
