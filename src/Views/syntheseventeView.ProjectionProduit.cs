/*
 * Turns groups of ticket-detail rows (statdetcticketview) into synthesevente summary rows, with
 * one method for each way of grouping: product, colour, size, site, commercial, site plus product,
 * and supplier plus product. Each method copies labels and unit values from the group's first row
 * and sums qte, totalttc, totalttcnet and totalhtnet over every row. The pourcentage share reads
 * libperformance, totalqte and totalttc, and no method here assigns them, so they must be set
 * before any group is projected. When libperformance is "qte" the share is based on quantity;
 * otherwise it is based on net TTC.
 */
using System.ComponentModel;
using System.Linq;
using Galvalia.Model;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Grid;
using Syncfusion.XlsIO;
using Syncfusion.Windows.Shared;
using System.Net.Http;
using System.Windows.Threading;
using Application = System.Windows.Application;
using System.Net.Http.Json;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for syntheseventeview.xaml
    /// </summary>
    public partial class syntheseventeView : UserControl, INotifyPropertyChanged
    {
        private sealed partial class SyntheseGroupProjection
        {
            /// <summary>
            /// Groups are keyed by a long product id. Text fields, remise and prixttc come from the
            /// first row only, so rows in the same group that differ on these keep just the first
            /// value.
            /// </summary>
            internal synthesevente ToSyntheseProduit(IGrouping<long, statdetcticketview> x)
            {
                // A group made by GroupBy always holds at least one row, so first is non-null for
                // such groups.
                statdetcticketview first = x.FirstOrDefault();
                // Worked share in quantity mode: a group with qte 5 and totalqte 20 gives 5 / 20 *
                // 100 = 25. A zero denominator gives 0 instead of a division error.
                return new synthesevente
                {
                    indicateurid = x.Key,
                    remise = first.remise,
                    indicateurlibelle = first.libelle,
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
            /// Colour ignores libperformance and always takes net TTC over totalttc. Because the
            /// test is &gt; 0 rather than != 0, a zero or negative totalttc gives a share of 0.
            /// </summary>
            internal synthesevente ToSyntheseCouleur(IGrouping<int, statdetcticketview> x)
            {
                return new synthesevente
                {
                    indicateurid = x.Key,
                    indicateurlibelle = x.FirstOrDefault().couleurlibelle,
                    qte = x.Sum(j => j.qte),
                    totalttc = x.Sum(j => j.totalttc),
                    totalttcnet = x.Sum(j => j.totalttcnet),
                    totalhtnet = x.Sum(j => j.totalhtnet),
                    pourcentage = totalttc > 0m ? x.Sum(j => j.totalttcnet) / totalttc * 100m : 0m
                };
            }

            /// <summary>
            /// Same rule as colour, with the label taken from taillelibelle. A totalttc of 200 and
            /// a group net of 50 give 25.
            /// </summary>
            internal synthesevente ToSyntheseTaille(IGrouping<int, statdetcticketview> x)
            {
                return new synthesevente
                {
                    indicateurid = x.Key,
                    indicateurlibelle = x.FirstOrDefault().taillelibelle,
                    qte = x.Sum(j => j.qte),
                    totalttc = x.Sum(j => j.totalttc),
                    totalttcnet = x.Sum(j => j.totalttcnet),
                    totalhtnet = x.Sum(j => j.totalhtnet),
                    pourcentage = totalttc > 0m ? x.Sum(j => j.totalttcnet) / totalttc * 100m : 0m
                };
            }

            /// <summary>
            /// Site uses the same quantity-or-amount switch as the product projection, with != 0
            /// guards, so a negative total still yields a (negative-signed) share.
            /// </summary>
            internal synthesevente ToSyntheseSite(IGrouping<int, statdetcticketview> x)
            {
                return new synthesevente
                {
                    indicateurid = x.Key,
                    indicateurlibelle = x.FirstOrDefault().sitelibelle,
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
            /// The key may be null. Rows with no commercial therefore form a single group.
            /// </summary>
            internal synthesevente ToSyntheseCommercial(IGrouping<long?, statdetcticketview> x)
            {
                synthesevente b = new synthesevente();
                // A null key is reported as id 0, so the no-commercial group cannot be told apart
                // from a real id 0 by indicateurid alone.
                b.indicateurid = x.Key ?? 0L;
                b.indicateurlibelle = x.FirstOrDefault().commercial;
                b.qte = x.Sum(j => j.qte);
                b.totalttc = x.Sum(j => j.totalttc);
                b.totalttcnet = x.Sum(j => j.totalttcnet);
                b.totalhtnet = x.Sum(j => j.totalhtnet);
                b.pourcentage = libperformance == "qte"
                    ? (totalqte != 0m ? x.Sum(j => j.qte) / totalqte * 100m : 0m)
                    : (totalttc != 0m ? x.Sum(j => j.totalttcnet) / totalttc * 100m : 0m);
                return b;
            }

            /// <summary>
            /// The key is dynamic and is read by member name at runtime. If it lacks siteid or
            /// produit2id, the access throws when the line runs, not when the code is compiled.
            /// </summary>
            internal synthesevente ToSyntheseSiteProduit(IGrouping<dynamic, statdetcticketview> x)
            {
                dynamic key = x.Key;
                statdetcticketview first = x.FirstOrDefault();
                synthesevente a = new synthesevente();
                // In this pairing, indicateur2 holds the site and indicateur holds the product.
                // The supplier projection follows the same layout with the supplier.
                a.indicateur2id = key.siteid;
                a.indicateur2libelle = first.sitelibelle;
                a.indicateurid = key.produit2id;
                a.remise = first.remise;
                a.indicateurlibelle = first.libelle;
                a.fournisseurlibelle = first.fournisseurlibelle;
                a.famillelibelle = first.famillelibelle;
                a.sousfamillelibelle = first.sousfamillelibelle;
                a.categorylibelle = first.categorylibelle;
                a.category4libelle = first.category4libelle;
                a.reference = first.reference;
                a.barcode2 = first.barcode;
                a.code = first.code;
                a.taillelibelle = first.taillelibelle;
                a.couleurlibelle = first.couleurlibelle;
                a.produit2id = key.produit2id;
                a.produitid = first.produitid;
                a.qte = x.Sum(j => j.qte);
                a.prixttc = first.prixttc;
                // Stock quantity is summed over the group's rows, so the total counts the stock
                // value once for each row in the group.
                a.qtestock = x.Sum(j => j.qtestock);
                a.totalttc = x.Sum(j => j.totalttc);
                a.totalttcnet = x.Sum(j => j.totalttcnet);
                a.totalhtnet = x.Sum(j => j.totalhtnet);
                a.pourcentage = libperformance == "qte"
                    ? (totalqte != 0m ? x.Sum(j => j.qte) / totalqte * 100m : 0m)
                    : (totalttc != 0m ? x.Sum(j => j.totalttcnet) / totalttc * 100m : 0m);
                // The site label is taken from the first row again, after indicateur2libelle, so
                // both fields hold the same text.
                a.sitelibelle = first.sitelibelle;
                return a;
            }

            /// <summary>
            /// The key carries fournisseurid and produit2id. Rows from several sites can share a
            /// group, so the site-specific fields keep only the first row's values.
            /// </summary>
            internal synthesevente ToSyntheseFournisseurProduit(IGrouping<dynamic, statdetcticketview> x)
            {
                dynamic key = x.Key;
                statdetcticketview first = x.FirstOrDefault();
                synthesevente b = new synthesevente();
                // The dynamic member is converted to long? at runtime. A missing supplier maps to
                // indicateur2id 0.
                long? fournisseurid = key.fournisseurid;
                b.indicateur2id = fournisseurid ?? 0L;
                b.indicateur2libelle = first.fournisseurlibelle;
                b.indicateurid = key.produit2id;
                b.remise = first.remise;
                b.indicateurlibelle = first.libelle;
                b.fournisseurlibelle = first.fournisseurlibelle;
                b.famillelibelle = first.famillelibelle;
                b.sousfamillelibelle = first.sousfamillelibelle;
                b.categorylibelle = first.categorylibelle;
                b.category4libelle = first.category4libelle;
                b.reference = first.reference;
                b.barcode2 = first.barcode;
                b.code = first.code;
                b.taillelibelle = first.taillelibelle;
                b.couleurlibelle = first.couleurlibelle;
                b.produit2id = key.produit2id;
                b.produitid = first.produitid;
                b.qte = x.Sum(j => j.qte);
                b.prixttc = first.prixttc;
                b.qtestock = x.Sum(j => j.qtestock);
                b.totalttc = x.Sum(j => j.totalttc);
                b.totalttcnet = x.Sum(j => j.totalttcnet);
                b.totalhtnet = x.Sum(j => j.totalhtnet);
                b.pourcentage = libperformance == "qte"
                    ? (totalqte != 0m ? x.Sum(j => j.qte) / totalqte * 100m : 0m)
                    : (totalttc != 0m ? x.Sum(j => j.totalttcnet) / totalttc * 100m : 0m);
                // Because a group can span sites, sitelibelle shows only the first row's site.
                b.sitelibelle = first.sitelibelle;
                return b;
            }
        }
    }
}
