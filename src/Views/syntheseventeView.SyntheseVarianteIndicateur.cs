/*
 * Builds one synthesevente summary row from a group of statdetcticketview ticket lines, at several
 * grouping levels. Each grouping helper receives a group keyed by product id plus one indicator
 * id, reads that indicator's label from the group's first line, and hands everything to
 * SyntheseProduit. SyntheseProduit copies descriptive fields from the first line, sums the
 * quantity, stock and amount columns over the whole group, and computes the group's percentage
 * share against totals supplied by the caller.
 */
using Galvalia.Model;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using DevExpress.Xpf.Grid;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using FastReport;
using Microsoft.Win32;
using System.Net.Http.Headers;
using DevExpress.Data.Filtering;
using Color = System.Windows.Media.Color;
using DevExpress.Xpf.Core.ConditionalFormatting;
using DevExpress.Xpf.Core;

using FastReport.Export.Pdf;

using DevExpress.Xpf.Grid.HitTest;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for syntheseventeView.xaml
    /// </summary>
    public partial class syntheseventeView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// A null category id is passed on as 0, so lines without a category share indicator id 0.
        /// </summary>
        private static synthesevente SyntheseParCategorie(IGrouping<(long produit2id, int? categoryid), statdetcticketview> x, string libperformance, decimal totalqte, decimal totalttc)
        {
            return SyntheseProduit(x, x.Key.produit2id, x.Key.categoryid ?? 0L, x.FirstOrDefault().categorylibelle, libperformance, totalqte, totalttc);
        }

        /// <summary>
        /// Works like SyntheseParCategorie but at the category4 level, where a null category4id
        /// also becomes 0.
        /// </summary>
        private static synthesevente SyntheseParCategorie4(IGrouping<(long produit2id, int? category4id), statdetcticketview> x, string libperformance, decimal totalqte, decimal totalttc)
        {
            return SyntheseProduit(x, x.Key.produit2id, x.Key.category4id ?? 0L, x.FirstOrDefault().category4libelle, libperformance, totalqte, totalttc);
        }

        /// <summary>
        /// The sous-famille id in the key is not nullable, so it passes through unchanged.
        /// </summary>
        private static synthesevente SyntheseParSousFamille(IGrouping<(long produit2id, int sousfamilleid), statdetcticketview> x, string libperformance, decimal totalqte, decimal totalttc)
        {
            return SyntheseProduit(x, x.Key.produit2id, x.Key.sousfamilleid, x.FirstOrDefault().sousfamillelibelle, libperformance, totalqte, totalttc);
        }

        private static synthesevente SyntheseParFamille(IGrouping<(long produit2id, int familleid), statdetcticketview> x, string libperformance, decimal totalqte, decimal totalttc)
        {
            return SyntheseProduit(x, x.Key.produit2id, x.Key.familleid, x.FirstOrDefault().famillelibelle, libperformance, totalqte, totalttc);
        }

        /// <summary>
        /// Fields such as remise, prixttc and the labels are read from the first line only, and
        /// other lines' values for them are ignored.
        /// </summary>
        private static synthesevente SyntheseProduit(IEnumerable<statdetcticketview> x, long produit2id, long indicateur2id, string indicateur2libelle, string libperformance, decimal totalqte, decimal totalttc)
        {
            // premier supplies every single-valued field below, while the sums run over all of x.
            var premier = x.FirstOrDefault();
            // With libperformance "qte", pourcentage is the summed quantity over totalqte times
            // 100, so 5 of 20 gives 25. Any other value divides the summed totalttcnet by totalttc
            // instead. A zero divisor makes the decimal division throw DivideByZeroException.
            return new synthesevente
            {
                indicateur2id = indicateur2id,
                indicateur2libelle = indicateur2libelle,
                indicateurid = produit2id,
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
                produit2id = produit2id,
                produitid = premier.produitid,
                qte = x.Sum(j => j.qte),
                prixttc = premier.prixttc,
                qtestock = x.Sum(j => j.qtestock),
                totalttc = x.Sum(j => j.totalttc),
                totalttcnet = x.Sum(j => j.totalttcnet),
                totalhtnet = x.Sum(j => j.totalhtnet),
                pourcentage = libperformance == "qte"
                    ? x.Sum(j => j.qte) / totalqte * 100m
                    : x.Sum(j => j.totalttcnet) / totalttc * 100m,
                sitelibelle = premier.sitelibelle
            };
        }
    }
}
