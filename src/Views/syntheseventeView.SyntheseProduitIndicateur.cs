/*
 * Builds one sales-summary row for each group of ticket lines, where a group is one product paired
 * with a second grouping value: category, category4, sub-family, family, day or month. Each public
 * method turns its group key into a numeric second id and a display label, then hands off to
 * CreerSynthese. CreerSynthese copies the descriptive fields from the group's first line and sums
 * the amounts over every line. The share it computes depends on the libperformance, totalqte and
 * totalttc members, which must already hold the run's totals before any group is converted.
 */
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    public partial class syntheseventeView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Regroupe les lignes de tickets par produit et par un second indicateur
        /// et calcule la part de chaque groupe dans le total des ventes.
        /// </summary>
        private sealed partial class epi
        {
            internal synthesevente ParCategorie(IGrouping<(long produitid, int? categoryid), statdetcticketview> x)
            {
                // A missing category becomes id 0, so uncategorised lines and a category whose
                // real id is 0 end up with the same second id.
                long indicateur2id = x.Key.categoryid.HasValue ? x.Key.categoryid.Value : 0L;
                return CreerSynthese(x, x.Key.produitid, indicateur2id, x.FirstOrDefault().categorylibelle);
            }

            internal synthesevente ParCategorie4(IGrouping<(long produitid, int? category4id), statdetcticketview> x)
            {
                // Same null-to-zero rule as ParCategorie, applied to category4.
                long indicateur2id = x.Key.category4id.HasValue ? x.Key.category4id.Value : 0L;
                return CreerSynthese(x, x.Key.produitid, indicateur2id, x.FirstOrDefault().category4libelle);
            }

            internal synthesevente ParSousFamille(IGrouping<(long produitid, int sousfamilleid), statdetcticketview> x)
            {
                return CreerSynthese(x, x.Key.produitid, x.Key.sousfamilleid, x.FirstOrDefault().sousfamillelibelle);
            }

            internal synthesevente ParFamille(IGrouping<(long produitid, int familleid), statdetcticketview> x)
            {
                return CreerSynthese(x, x.Key.produitid, x.Key.familleid, x.FirstOrDefault().famillelibelle);
            }

            internal synthesevente ParJour(IGrouping<(long produitid, DateTime Date), statdetcticketview> x)
            {
                // Month and day are padded to two digits, so the id reads as year, month, day
                // digits (day 5 of month 3 gives year digits followed by 0305) and numeric order
                // matches calendar order.
                long indicateur2id = Convert.ToInt64(string.Format("{0}{1}{2}", x.Key.Date.Year, x.Key.Date.Month.ToString("00"), x.Key.Date.Day.ToString("00")));
                return CreerSynthese(x, x.Key.produitid, indicateur2id, x.Key.Date.ToString("dd/MM/yyyy"));
            }

            internal synthesevente ParMois(IGrouping<(long produitid, int Year, int Month), statdetcticketview> x)
            {
                // The format puts the month before the year, so month 11 gives 11 followed by the
                // four year digits. Months below 10 lose their leading zero in the conversion, and
                // ids order by month before year.
                long indicateur2id = Convert.ToInt64(string.Format("{1}{0}", x.Key.Year, x.Key.Month.ToString("00")));
                // The label is shown as MM-yyyy, with the month padded to two digits.
                string indicateur2libelle = string.Format("{1}-{0}", x.Key.Year, x.Key.Month.ToString("00"));
                return CreerSynthese(x, x.Key.produitid, indicateur2id, indicateur2libelle);
            }

            private synthesevente CreerSynthese(IEnumerable<statdetcticketview> lignes, long produitid, long indicateur2id, string indicateur2libelle)
            {
                // Every descriptive field and the unit price are taken from this first line, so
                // they assume all lines in the group agree on them.
                var premier = lignes.FirstOrDefault();
                // When libperformance is "qte", the share is the group's summed quantity over
                // totalqte; otherwise it is the summed net TTC over totalttc. Either result is
                // times 100, and a zero total gives 0 instead of dividing by zero.
                return new synthesevente
                {
                    indicateurid = produitid,
                    indicateur2id = indicateur2id,
                    indicateur2libelle = indicateur2libelle,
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
                    qte = lignes.Sum(j => j.qte),
                    prixttc = premier.prixttc,
                    totalttc = lignes.Sum(j => j.totalttc),
                    totalttcnet = lignes.Sum(j => j.totalttcnet),
                    totalhtnet = lignes.Sum(j => j.totalhtnet),
                    pourcentage = libperformance == "qte"
                        ? (totalqte == 0 ? 0 : lignes.Sum(j => j.qte) / totalqte * 100)
                        : (totalttc == 0 ? 0 : lignes.Sum(j => j.totalttcnet) / totalttc * 100)
                };
            }
        }
    }
}
