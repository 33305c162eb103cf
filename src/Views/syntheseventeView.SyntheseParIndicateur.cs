/*
 * Builds summary rows (synthesevente) from grouped statdetcticketview rows, with one converter per
 * grouping key: product and discount, product, category, category4, sous-famille, famille,
 * supplier, numero and day. Each converter sums quantity and the gross, net incl. tax and net
 * excl. tax totals over its group. The two product converters also sum stock quantity and copy
 * descriptive text from the group's first row. Every converter calls CalculerPourcentage, which
 * divides by the totalqte or totalttc field depending on libperformance. Those fields must
 * therefore hold the totals of the whole selection before any group is converted.
 */
using Galvalia.Model;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour syntheseventeView.xaml
    /// </summary>
    public partial class syntheseventeView : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        private sealed partial class epi
        {
            public syntheseventeView asja;
            public List<int> distfamilleid, distsousfamilleid, distsaisons, distrayons;
            public List<string> disttailleid, distcouleurid;
            public bool isfamille, istaille, iscouleur, issousfamille, issaison, israyon, isfournisseur;
            public int modedate;
            public DateTime? vdatedeb, vdatefin;

            private decimal CalculerPourcentage(IEnumerable<statdetcticketview> lignes)
            {
                // Share of the whole selection as a percentage: quantity when libperformance is
                // "qte", otherwise net amount incl. tax. Example: a group of 30 out of a totalqte
                // of 120 gives 25. A zero total gives 0.
                return libperformance == "qte"
                    ? (totalqte == 0 ? 0 : lignes.Sum(j => j.qte) / totalqte * 100)
                    : (totalttc == 0 ? 0 : lignes.Sum(j => j.totalttcnet) / totalttc * 100);
            }

            /// <summary>
            /// Builds one row per (product, discount rate) pair, so a product sold at two rates
            /// yields two rows sharing indicateurid and produit2id. indicateur2id is fixed at 0.
            /// indicateur2libelle puts the rate before a percent sign with at most two decimals: a
            /// rate of 10 gives "10 %" and 12.5 gives "12.5 %", using the current culture's decimal
            /// separator.
            /// </summary>
            internal synthesevente ToSyntheseRemise(IGrouping<(long produit2id, decimal remise), statdetcticketview> x)
            {
                // A group produced by GroupBy always has at least one row, so premier is not null
                // there. All descriptive columns and prixttc come from this single row, so if rows
                // in the group disagree on them, the first row's values win.
                var premier = x.FirstOrDefault();
                return new synthesevente
                {
                    indicateur2id = 0L,
                    indicateur2libelle = string.Format("{1} {0}", "%", x.Key.remise.ToString("0.##")),
                    indicateurid = x.Key.produit2id,
                    remise = premier.remise,
                    indicateurlibelle = premier.libelle,
                    fournisseurlibelle = premier.fournisseurlibelle,
                    famillelibelle = premier.famillelibelle,
                    sousfamillelibelle = premier.sousfamillelibelle,
                    categorylibelle = premier.categorylibelle,
                    category4libelle = premier.category4libelle,
                    reference = premier.reference,
                    barcode2 = premier.barcode,
                    code = premier.code,
                    taillelibelle = premier.taillelibelle,
                    couleurlibelle = premier.couleurlibelle,
                    produit2id = x.Key.produit2id,
                    produitid = premier.produitid,
                    qte = x.Sum(j => j.qte),
                    prixttc = premier.prixttc,
                    qtestock = x.Sum(j => j.qtestock),
                    totalttc = x.Sum(j => j.totalttc),
                    totalttcnet = x.Sum(j => j.totalttcnet),
                    totalhtnet = x.Sum(j => j.totalhtnet),
                    pourcentage = CalculerPourcentage(x),
                    sitelibelle = premier.sitelibelle
                };
            }

            /// <summary>
            /// Same shape as ToSyntheseRemise, but grouped on the product id alone, so all discount
            /// rates of a product merge into one row. No indicateur2 columns are set.
            /// </summary>
            internal synthesevente ToSyntheseProduit(IGrouping<long, statdetcticketview> x)
            {
                // As in ToSyntheseRemise, labels, remise and prixttc are taken from the first row
                // only, while the quantities and totals are summed over the whole group.
                var premier = x.FirstOrDefault();
                // siteid is filled only when issite is set and distsiteid holds exactly one entry.
                // With no sites, or two or more, it stays 0, because one product row may then mix
                // sales from several sites.
                return new synthesevente
                {
                    indicateurid = x.Key,
                    remise = premier.remise,
                    indicateurlibelle = premier.libelle,
                    fournisseurlibelle = premier.fournisseurlibelle,
                    famillelibelle = premier.famillelibelle,
                    sousfamillelibelle = premier.sousfamillelibelle,
                    categorylibelle = premier.categorylibelle,
                    category4libelle = premier.category4libelle,
                    reference = premier.reference,
                    barcode2 = premier.barcode,
                    code = premier.code,
                    taillelibelle = premier.taillelibelle,
                    couleurlibelle = premier.couleurlibelle,
                    produit2id = x.Key,
                    produitid = premier.produitid,
                    qte = x.Sum(j => j.qte),
                    prixttc = premier.prixttc,
                    qtestock = x.Sum(j => j.qtestock),
                    totalttc = x.Sum(j => j.totalttc),
                    totalttcnet = x.Sum(j => j.totalttcnet),
                    totalhtnet = x.Sum(j => j.totalhtnet),
                    pourcentage = CalculerPourcentage(x),
                    sitelibelle = premier.sitelibelle,
                    siteid = issite && distsiteid.Count == 1 ? premier.siteid : 0
                };
            }

            /// <summary>
            /// A null category key is reported as id 0. Its label still comes from the first row,
            /// so rows without a category form a single group whose label is whatever that row
            /// carries.
            /// </summary>
            internal synthesevente ToSyntheseCategorie(IGrouping<int?, statdetcticketview> x)
            {
                return new synthesevente
                {
                    indicateurid = x.Key.HasValue ? x.Key.Value : 0L,
                    indicateurlibelle = x.FirstOrDefault().categorylibelle,
                    qte = x.Sum(j => j.qte),
                    totalttc = x.Sum(j => j.totalttc),
                    totalttcnet = x.Sum(j => j.totalttcnet),
                    totalhtnet = x.Sum(j => j.totalhtnet),
                    pourcentage = CalculerPourcentage(x)
                };
            }

            /// <summary>
            /// Same rules as ToSyntheseCategorie, applied to the category4 key and label: a null
            /// key becomes id 0 and the label comes from the first row.
            /// </summary>
            internal synthesevente ToSyntheseCategorie4(IGrouping<int?, statdetcticketview> x)
            {
                return new synthesevente
                {
                    indicateurid = x.Key.HasValue ? x.Key.Value : 0L,
                    indicateurlibelle = x.FirstOrDefault().category4libelle,
                    qte = x.Sum(j => j.qte),
                    totalttc = x.Sum(j => j.totalttc),
                    totalttcnet = x.Sum(j => j.totalttcnet),
                    totalhtnet = x.Sum(j => j.totalhtnet),
                    pourcentage = CalculerPourcentage(x)
                };
            }

            /// <summary>
            /// The key is a non-nullable int, so it is copied straight into indicateurid. The label
            /// is the first row's sous-famille text.
            /// </summary>
            internal synthesevente ToSyntheseSousFamille(IGrouping<int, statdetcticketview> x)
            {
                return new synthesevente
                {
                    indicateurid = x.Key,
                    indicateurlibelle = x.FirstOrDefault().sousfamillelibelle,
                    qte = x.Sum(j => j.qte),
                    totalttc = x.Sum(j => j.totalttc),
                    totalttcnet = x.Sum(j => j.totalttcnet),
                    totalhtnet = x.Sum(j => j.totalhtnet),
                    pourcentage = CalculerPourcentage(x)
                };
            }

            /// <summary>
            /// Same as ToSyntheseSousFamille, but keyed and labelled by famille.
            /// </summary>
            internal synthesevente ToSyntheseFamille(IGrouping<int, statdetcticketview> x)
            {
                return new synthesevente
                {
                    indicateurid = x.Key,
                    indicateurlibelle = x.FirstOrDefault().famillelibelle,
                    qte = x.Sum(j => j.qte),
                    totalttc = x.Sum(j => j.totalttc),
                    totalttcnet = x.Sum(j => j.totalttcnet),
                    totalhtnet = x.Sum(j => j.totalhtnet),
                    pourcentage = CalculerPourcentage(x)
                };
            }

            /// <summary>
            /// Rows with a null supplier key are pooled under id 0. That id can clash with a real
            /// supplier whose id is 0.
            /// </summary>
            internal synthesevente ToSyntheseFournisseur(IGrouping<long?, statdetcticketview> x)
            {
                return new synthesevente
                {
                    indicateurid = x.Key.HasValue ? x.Key.Value : 0L,
                    indicateurlibelle = x.FirstOrDefault().fournisseurlibelle,
                    qte = x.Sum(j => j.qte),
                    totalttc = x.Sum(j => j.totalttc),
                    totalttcnet = x.Sum(j => j.totalttcnet),
                    totalhtnet = x.Sum(j => j.totalhtnet),
                    pourcentage = CalculerPourcentage(x)
                };
            }

            /// <summary>
            /// No text label exists for this key, so the number itself, converted to a string,
            /// serves as both id and label.
            /// </summary>
            internal synthesevente ToSyntheseNumero(IGrouping<int, statdetcticketview> x)
            {
                return new synthesevente
                {
                    indicateurid = x.Key,
                    indicateurlibelle = x.Key.ToString(),
                    qte = x.Sum(j => j.qte),
                    totalttc = x.Sum(j => j.totalttc),
                    totalttcnet = x.Sum(j => j.totalttcnet),
                    totalhtnet = x.Sum(j => j.totalhtnet),
                    pourcentage = CalculerPourcentage(x)
                };
            }

            /// <summary>
            /// Only the date part of the key is used. Both the id and the label ignore any time of
            /// day.
            /// </summary>
            internal synthesevente ToSyntheseDate(IGrouping<DateTime, statdetcticketview> x)
            {
                // The id joins the year, the two-digit month and the two-digit day into one number
                // (yyyyMMdd), so for four-digit years later days sort higher. In the label format,
                // "/" is replaced by the current culture's date separator.
                return new synthesevente
                {
                    indicateurid = Convert.ToInt64(string.Format("{0}{1}{2}", x.Key.Year, x.Key.Month.ToString("00"), x.Key.Day.ToString("00"))),
                    indicateurlibelle = x.Key.ToString("dd/MM/yyyy"),
                    qte = x.Sum(j => j.qte),
                    totalttc = x.Sum(j => j.totalttc),
                    totalttcnet = x.Sum(j => j.totalttcnet),
                    totalhtnet = x.Sum(j => j.totalhtnet),
                    pourcentage = CalculerPourcentage(x)
                };
            }
        }
    }
}
