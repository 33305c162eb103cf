/*
 * Turns one group of ticket detail rows into one synthesevente summary row, for four groupings:
 * sub-family, family, day and month, each paired with produit2id in the key. Each method copies
 * descriptive fields from the group's first row, sums the quantity, stock and amount columns, and
 * builds the grouping id and label from the dynamic key. All four read the shared fields
 * libperformance, totalqte and totalttc to compute pourcentage, so a caller sets those fields
 * before projecting any group.
 */
using ClosedXML.Excel;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.Services;
using System;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;
using System.Runtime.ConstrainedExecution;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Syncfusion.XlsIO;
using ClosedXML.Excel;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour syntheseventeView.xaml
    /// </summary>
    public partial class syntheseventeView : UserControl, INotifyPropertyChanged
    {
        private sealed partial class SyntheseGroupProjection
        {
            /// <summary>
            /// Chooses the measure for pourcentage. Only the exact string "qte" selects quantity;
            /// any other value, null included, selects net TTC.
            /// </summary>
            public string libperformance;
            /// <summary>
            /// Denominator used when libperformance is "qte". If it is left at 0, every quantity
            /// share comes out 0.
            /// </summary>
            public decimal totalqte;
            /// <summary>
            /// Denominator for the amount share. Each group's summed totalttcnet is divided by it,
            /// not the group's totalttc.
            /// </summary>
            public decimal totalttc;

            /// <summary>
            /// The key is dynamic, so sousfamilleid and produit2id are resolved at run time. A key
            /// without them throws a binder exception only when this method runs. produit2id fills
            /// both indicateurid and produit2id, so each result row is one product within one
            /// sub-family.
            /// </summary>
            internal synthesevente BySousFamille(IGrouping<dynamic, statdetcticketview> x)
            {
                // The first row supplies every field that is not summed, so prixttc, remise and
                // the labels reflect that row only, even if later rows differ. An empty group
                // would leave first null, and the next access would throw.
                statdetcticketview first = x.FirstOrDefault();
                synthesevente a = new synthesevente();
                a.indicateur2id = x.Key.sousfamilleid;
                a.indicateur2libelle = first.sousfamillelibelle;
                a.indicateurid = x.Key.produit2id;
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
                a.produit2id = x.Key.produit2id;
                a.produitid = first.produitid;
                // These five columns are summed over every row of the group, unlike the fields
                // copied from the first row.
                a.qte = x.Sum(j => j.qte);
                a.prixttc = first.prixttc;
                a.qtestock = x.Sum(j => j.qtestock);
                a.totalttc = x.Sum(j => j.totalttc);
                a.totalttcnet = x.Sum(j => j.totalttcnet);
                a.totalhtnet = x.Sum(j => j.totalhtnet);
                // With "qte", the share is of total quantity; any other value uses net TTC.
                // A zero total gives 0. Example: group qte 5 over totalqte 20 gives 25.
                a.pourcentage = libperformance == "qte"
                    ? (totalqte != 0m ? x.Sum(j => j.qte) / totalqte * 100m : 0m)
                    : (totalttc != 0m ? x.Sum(j => j.totalttcnet) / totalttc * 100m : 0m);
                a.sitelibelle = first.sitelibelle;
                return a;
            }

            /// <summary>
            /// Works like BySousFamille, except that the key must expose familleid and the grouping
            /// label is the family label.
            /// </summary>
            internal synthesevente ByFamille(IGrouping<dynamic, statdetcticketview> x)
            {
                statdetcticketview first = x.FirstOrDefault();
                synthesevente a = new synthesevente();
                a.indicateur2id = x.Key.familleid;
                a.indicateur2libelle = first.famillelibelle;
                a.indicateurid = x.Key.produit2id;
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
                a.produit2id = x.Key.produit2id;
                a.produitid = first.produitid;
                a.qte = x.Sum(j => j.qte);
                a.prixttc = first.prixttc;
                a.qtestock = x.Sum(j => j.qtestock);
                a.totalttc = x.Sum(j => j.totalttc);
                a.totalttcnet = x.Sum(j => j.totalttcnet);
                a.totalhtnet = x.Sum(j => j.totalhtnet);
                // Same share rule as BySousFamille.
                a.pourcentage = libperformance == "qte"
                    ? (totalqte != 0m ? x.Sum(j => j.qte) / totalqte * 100m : 0m)
                    : (totalttc != 0m ? x.Sum(j => j.totalttcnet) / totalttc * 100m : 0m);
                a.sitelibelle = first.sitelibelle;
                return a;
            }

            /// <summary>
            /// The key must expose Date, which is converted to DateTime at run time, plus
            /// produit2id.
            /// </summary>
            internal synthesevente ByJour(IGrouping<dynamic, statdetcticketview> x)
            {
                statdetcticketview first = x.FirstOrDefault();
                DateTime date = x.Key.Date;
                synthesevente c = new synthesevente()
                {
                    indicateur2id = Convert.ToInt64(string.Format("{0}{1}{2}", date.Year, date.Month.ToString("00"), date.Day.ToString("00"))),
                    indicateur2libelle = date.ToString("dd/MM/yyyy")
                };
                c.indicateurid = x.Key.produit2id;
                c.remise = first.remise;
                c.indicateurlibelle = first.libelle;
                c.fournisseurlibelle = first.fournisseurlibelle;
                c.famillelibelle = first.famillelibelle;
                c.sousfamillelibelle = first.sousfamillelibelle;
                c.categorylibelle = first.categorylibelle;
                c.category4libelle = first.category4libelle;
                c.reference = first.reference;
                c.barcode2 = first.barcode;
                c.code = first.code;
                c.taillelibelle = first.taillelibelle;
                c.couleurlibelle = first.couleurlibelle;
                c.produit2id = x.Key.produit2id;
                c.produitid = first.produitid;
                c.qte = x.Sum(j => j.qte);
                c.prixttc = first.prixttc;
                c.qtestock = x.Sum(j => j.qtestock);
                c.totalttc = x.Sum(j => j.totalttc);
                c.totalttcnet = x.Sum(j => j.totalttcnet);
                c.totalhtnet = x.Sum(j => j.totalhtnet);
                // Same share rule.
                c.pourcentage = libperformance == "qte"
                    ? (totalqte != 0m ? x.Sum(j => j.qte) / totalqte * 100m : 0m)
                    : (totalttc != 0m ? x.Sum(j => j.totalttcnet) / totalttc * 100m : 0m);
                c.sitelibelle = first.sitelibelle;
                return c;
            }

            /// <summary>
            /// The key must expose Year and Month, converted to int at run time, plus produit2id.
            /// </summary>
            internal synthesevente ByMois(IGrouping<dynamic, statdetcticketview> x)
            {
                statdetcticketview first = x.FirstOrDefault();
                int year = x.Key.Year;
                int month = x.Key.Month;
                synthesevente b = new synthesevente()
                {
                    indicateur2id = Convert.ToInt64(string.Format("{1}{0}", year, month.ToString("00"))),
                    indicateur2libelle = string.Format("{1}-{0}", year, month.ToString("00"))
                };
                b.indicateurid = x.Key.produit2id;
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
                b.produit2id = x.Key.produit2id;
                b.produitid = first.produitid;
                b.qte = x.Sum(j => j.qte);
                b.prixttc = first.prixttc;
                b.qtestock = x.Sum(j => j.qtestock);
                b.totalttc = x.Sum(j => j.totalttc);
                b.totalttcnet = x.Sum(j => j.totalttcnet);
                b.totalhtnet = x.Sum(j => j.totalhtnet);
                // Same share rule.
                b.pourcentage = libperformance == "qte"
                    ? (totalqte != 0m ? x.Sum(j => j.qte) / totalqte * 100m : 0m)
                    : (totalttc != 0m ? x.Sum(j => j.totalttcnet) / totalttc * 100m : 0m);
                // The site label also comes from the first row, and the key has no site, so a
                // group spanning several sites shows only one of them.
                b.sitelibelle = first.sitelibelle;
                return b;
            }
        }
    }
}
