/*
 * Aggregates sales detail rows into the indicateurlist summary for the synthesis view.
 * chargersynthese first reads the performance basis from the session and the overall totals from
 * parametres. It then groups listinddetview according to the management mode and the date options.
 * Next it groups filtrablelistinddetview according to graphpardatemois and comparaison. Every
 * grouping sums quantities and amounts per group, copies descriptive fields from the group's first
 * row, and gives the group's share of the overall total as a percentage.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Controls;
namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour syntheseventeView.xaml
    /// </summary>
    public partial class syntheseventeView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Reads sessiondata, parametres, listinddetview and filtrablelistinddetview, and writes
        /// only indicateurlist. The lists and totals must therefore be filled before this is
        /// called.
        /// </summary>
        private void chargersynthese()
        {
            // Picks the percentage basis. "qte" means share of quantity; any other value, null
            // included, means share of the net TTC amount.
            string libperformance = sessiondata.libperformance;        
            // Convert.ToDecimal turns a null object into 0, and a zero total gives a percentage of 0.
            decimal totalqte = Convert.ToDecimal(parametres.totalqte);
            // The amount denominator comes from parametres.totalpa and is divided into each
            // group's summed totalttcnet.
            decimal totalttc = Convert.ToDecimal(parametres.totalpa);

            // Daily branch: mode "G", a start date set, and monthly graphing not requested. The
            // test is != true, so a false or null graphpardatemois both land here.
            if (sessiondata.modegestion == "G" && parametres.datedebutcur != null && parametres.graphpardatemois != true)
            {
                // One row per product variant and calendar day; grouping on x.date.Date ignores
                // the time of day. indicateur2id packs the day as yyyyMMdd digits, so year Y,
                // month 3, day 5 gives Y followed by 0305, parsed into a long. FirstOrDefault
                // never returns null here, because every GroupBy group holds at least one row.
                // Percentage example: a group qte of 25 against a totalqte of 200 gives 25 / 200 *
                // 100 = 12.5.
                indicateurlist = listinddetview.GroupBy(x => new { x.produit2id, x.date.Date }).Select(x => new synthesevente
            {
                indicateur2id = Convert.ToInt64(string.Format("{0}{1}{2}", x.Key.Date.Year, x.Key.Date.Month.ToString("00"), x.Key.Date.Day.ToString("00"))),
                indicateur2libelle = x.Key.Date.ToString("dd/MM/yyyy"),
                indicateurid = x.Key.produit2id,
                remise = x.FirstOrDefault().remise,
                indicateurlibelle = x.FirstOrDefault().libelle,
                fournisseurlibelle =x.FirstOrDefault().fournisseurlibelle,
                famillelibelle =x.FirstOrDefault().famillelibelle,
                sousfamillelibelle =x.FirstOrDefault().sousfamillelibelle,
                categorylibelle =x.FirstOrDefault().categorylibelle,
                category4libelle =x.FirstOrDefault().category4libelle,
                reference =x.FirstOrDefault().reference,
                barcode2 =x.FirstOrDefault().barcode,
                code =x.FirstOrDefault().code,
                taillelibelle =x.FirstOrDefault().taillelibelle,
                couleurlibelle =x.FirstOrDefault().couleurlibelle,
                produit2id = x.Key.produit2id,
                produitid = x.FirstOrDefault().produitid,
                qte = x.Sum(j => j.qte),
                prixttc =x.FirstOrDefault().prixttc,
                qtestock = x.Sum(j => j.qtestock),
                totalttc = x.Sum(j => j.totalttc),
                totalttcnet = x.Sum(j => j.totalttcnet),
                totalhtnet = x.Sum(j => j.totalhtnet),
                pourcentage = libperformance == "qte" ? (totalqte == 0 ? 0 : x.Sum(j => j.qte) / totalqte * 100) : (totalttc == 0 ? 0 : x.Sum(j => j.totalttcnet) / totalttc * 100),
                sitelibelle = x.FirstOrDefault().sitelibelle
            }).ToList();


            }



            else if (sessiondata.modegestion == "G" && parametres.datedebutcur != null && parametres.graphpardatemois == true)
            {

                // Monthly branch: one row per product variant, year and month. The id format puts
                // {1} (month) before {0} (year), so month 3 of year Y gives "03" followed by Y,
                // and Int64 parsing drops the leading zero. The label reads 03-Y.
                indicateurlist = listinddetview.GroupBy(x => new { x.produit2id, x.date.Year, x.date.Month }).Select(x => new synthesevente
            {
                indicateur2id = Convert.ToInt64(string.Format("{1}{0}", x.Key.Year, x.Key.Month.ToString("00"))),
                indicateur2libelle = string.Format("{1}-{0}", x.Key.Year, x.Key.Month.ToString("00")),
                indicateurid = x.Key.produit2id,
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
                taillelibelle = x.FirstOrDefault().taillelibelle,
                couleurlibelle = x.FirstOrDefault().couleurlibelle,
                produit2id = x.Key.produit2id,
                produitid = x.FirstOrDefault().produitid,
                qte = x.Sum(j => j.qte),
                prixttc = x.FirstOrDefault().prixttc,
                qtestock = x.Sum(j => j.qtestock),
                totalttc = x.Sum(j => j.totalttc),
                totalttcnet = x.Sum(j => j.totalttcnet),
                totalhtnet = x.Sum(j => j.totalhtnet),
                pourcentage = libperformance == "qte" ? (totalqte == 0 ? 0 : x.Sum(j => j.qte) / totalqte * 100) : (totalttc == 0 ? 0 : x.Sum(j => j.totalttcnet) / totalttc * 100),
                sitelibelle = x.FirstOrDefault().sitelibelle
            }).ToList();


            }


            else
            {

                // Fallback when the mode is not "G" or no start date is set: one row per produitid
                // across all dates, with no period fields. produit2id receives the produitid key
                // here, not a variant id.
                indicateurlist = listinddetview.GroupBy(x => x.produitid).Select(x => new synthesevente
                {
                    indicateurid = x.Key,
                    remise = x.FirstOrDefault().remise,
                    indicateurlibelle = x.FirstOrDefault().libelle,
                    fournisseurlibelle = x.FirstOrDefault().fournisseurlibelle,
                    famillelibelle =x.FirstOrDefault().famillelibelle,
                    sousfamillelibelle =x.FirstOrDefault().sousfamillelibelle,
                    categorylibelle =x.FirstOrDefault().categorylibelle,
                    category4libelle =x.FirstOrDefault().category4libelle,
                    reference =x.FirstOrDefault().reference,
                    barcode2 =x.FirstOrDefault().barcode,
                    code =x.FirstOrDefault().code,
                    taillelibelle =x.FirstOrDefault().taillelibelle,
                    couleurlibelle =x.FirstOrDefault().couleurlibelle,
                    produit2id = x.Key,
                    produitid = x.FirstOrDefault().produitid,
                    qte = x.Sum(j => j.qte),
                    prixttc =x.FirstOrDefault().prixttc,
                    qtestock = x.Sum(j => j.qtestock),
                    totalttc = x.Sum(j => j.totalttc),
                    totalttcnet = x.Sum(j => j.totalttcnet),
                    totalhtnet = x.Sum(j => j.totalhtnet),
                    pourcentage = libperformance == "qte" ? (totalqte == 0 ? 0 : x.Sum(j => j.qte) / totalqte * 100) : (totalttc == 0 ? 0 : x.Sum(j => j.totalttcnet) / totalttc * 100),
                    sitelibelle = x.FirstOrDefault().sitelibelle
                }).ToList();


            }


            // This second grouping works on filtrablelistinddetview and is chosen by comparaison
            // when monthly graphing is on. "Année", "Mois" and "Jour" each map to a different
            // grouping level, matched by exact string.
            if (parametres.graphpardatemois == true && parametres.comparaison == "Année")
            {
                // categoryid is nullable, so all rows without a category fall into one group whose
                // id becomes 0. Only totals and the category label are filled; product descriptive
                // fields keep their defaults.
                indicateurlist = filtrablelistinddetview.GroupBy(x => x.categoryid).Select(x => new synthesevente
                {
                    indicateurid = x.Key == null ? 0 : x.Key.Value,
                    indicateurlibelle = x.FirstOrDefault().categorylibelle,
                    qte = x.Sum(j => j.qte),
                    totalttc = x.Sum(j => j.totalttc),
                    totalttcnet = x.Sum(j => j.totalttcnet),
                    totalhtnet = x.Sum(j => j.totalhtnet),
                    pourcentage = libperformance == "qte" ? (totalqte == 0 ? 0 : x.Sum(j => j.qte) / totalqte * 100) : (totalttc == 0 ? 0 : x.Sum(j => j.totalttcnet) / totalttc * 100)
                }).ToList();


            }



            else if (parametres.graphpardatemois == true && parametres.comparaison == "Mois")
            {
                // Same shape as the yearly case but keyed on category4id. The null key again maps
                // to id 0, and the label comes from category4libelle.
                indicateurlist = filtrablelistinddetview.GroupBy(x => x.category4id).Select(x => new synthesevente
                {
                    indicateurid = x.Key == null ? 0 : x.Key.Value,
                    indicateurlibelle = x.FirstOrDefault().category4libelle,
                    qte = x.Sum(j => j.qte),
                    totalttc = x.Sum(j => j.totalttc),
                    totalttcnet = x.Sum(j => j.totalttcnet),
                    totalhtnet = x.Sum(j => j.totalhtnet),
                    pourcentage = libperformance == "qte" ? (totalqte == 0 ? 0 : x.Sum(j => j.qte) / totalqte * 100) : (totalttc == 0 ? 0 : x.Sum(j => j.totalttcnet) / totalttc * 100)
                }).ToList();


            }

           

            else if (parametres.graphpardatemois == true && parametres.comparaison == "Jour")
            {
                // sousfamilleid is used as the id as it stands, with no null mapping, and
                // sousfamillelibelle gives the label.
                indicateurlist = filtrablelistinddetview.GroupBy(x => x.sousfamilleid).Select(x => new synthesevente
                {
                    indicateurid = x.Key,
                    indicateurlibelle = x.FirstOrDefault().sousfamillelibelle,
                    qte = x.Sum(j => j.qte),
                    totalttc = x.Sum(j => j.totalttc),
                    totalttcnet = x.Sum(j => j.totalttcnet),
                    totalhtnet = x.Sum(j => j.totalhtnet),
                    pourcentage = libperformance == "qte" ? (totalqte == 0 ? 0 : x.Sum(j => j.qte) / totalqte * 100) : (totalttc == 0 ? 0 : x.Sum(j => j.totalttcnet) / totalttc * 100)
                }).ToList();


            }


            else
            {
                // Reached when monthly graphing is off or comparaison matches none of the three
                // strings. Groups by famillepdvid and labels each group with famillelibelle.
                indicateurlist = filtrablelistinddetview.GroupBy(x => x.famillepdvid).Select(x => new synthesevente
                {
                    indicateurid = x.Key,
                    indicateurlibelle = x.FirstOrDefault().famillelibelle,
                    qte = x.Sum(j => j.qte),
                    totalttc = x.Sum(j => j.totalttc),
                    totalttcnet = x.Sum(j => j.totalttcnet),
                    totalhtnet = x.Sum(j => j.totalhtnet),
                    pourcentage = libperformance == "qte" ? (totalqte == 0 ? 0 : x.Sum(j => j.qte) / totalqte * 100) : (totalttc == 0 ? 0 : x.Sum(j => j.totalttcnet) / totalttc * 100)
                }).ToList();

            }
        }

    }
}
