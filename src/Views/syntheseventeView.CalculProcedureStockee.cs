/*
 * Rebuilds the sales-synthesis lists shown by this view. Calcul first runs a per-domain stored
 * procedure with the period, the performance measure and the filter keys. It then reads ticket
 * lines from a second per-domain procedure through the EF context and keeps the undeleted ones
 * dated from DebutDate up to now. It totals them in the chosen measure and groups them four ways
 * (by site, supplier, category and category4, each crossed with product variant), storing each
 * grouping with per-group shares in a matching SViewModel list. NotifyPropertyChanged raises
 * PropertyChanged for bound properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Galvalia.Model;

namespace Galvalia.Views
{
    public partial class syntheseventeView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Period start sent as text to the first procedure, with null sent as an empty string; it
        /// plays no part in the later in-memory date filter.
        /// </summary>
        string debut;
        /// <summary>
        /// Period end, sent the same way as debut; the in-memory filter below uses the current time
        /// as its upper bound instead.
        /// </summary>
        string fin;

        /// <summary>
        /// Runs fully synchronously: the procedure call (up to 300 seconds) and the read through
        /// ctx both block the calling thread, and the four SViewModel lists are replaced only after
        /// every grouping has been built.
        /// </summary>
        void Calcul()
        {
            // With no list or an empty one, the measure falls back to "Chiffre d'affaires", which
            // the checks below treat as revenue mode using totalttcnet.
            PerformanceCommerciale = ListePerformances != null && ListePerformances.Count() > 0 ? ListePerformances.FirstOrDefault() : "Chiffre d'affaires";

            // Only the domain suffix is spliced into the SQL text; every other value goes in as a
            // parameter. EXEC passes arguments by position, so this order, including the leading
            // 'Catégorie' literal and the trailing 0,0, must match the procedure's parameter list.
            string query = "exec [SP_performancecommerce_" + CscNetGalvalia.Domain + "] " + "'Catégorie'" + ", @debut, @fin, @performance" +
                ", @site, @famille, @sousfamille" +
                ", @category, @category4, @saison" +
                ", @fournisseur, @produit, @produitreferencefournisseur" +
                ", @qte, @barcode, @reference" +
                ", @operator,0,0";


            // This connection, opened from scs, serves only the first procedure and is disposed
            // before the ctx read below.
            using (SqlConnection connection = new SqlConnection(scs))
            {
                connection.Open();

                using (SqlCommand command = new SqlCommand(query, connection))
                {
                    // CommandTimeout is in seconds, so the procedure may run up to five minutes
                    // before SqlClient throws.
                    command.CommandTimeout = 300;

                    // AddWithValue on a string sends nvarchar, so the dates travel as text and
                    // their format is whatever debut and fin hold.
                    command.Parameters.AddWithValue("@debut", debut ?? "");
                    command.Parameters.AddWithValue("@fin", fin ?? "");
                    command.Parameters.AddWithValue("@performance", PerformanceCommerciale ?? "");
                    // Numeric keys are sent as strings, with an unset key (null) becoming "0"; the
                    // same applies to the nine keys down to @qte.
                    command.Parameters.AddWithValue("@site", (P_Site.Key ?? 0).ToString());
                    command.Parameters.AddWithValue("@famille", (P_Famille.Key ?? 0).ToString());
                    command.Parameters.AddWithValue("@sousfamille", (P_SousFamille.Key ?? 0).ToString());
                    command.Parameters.AddWithValue("@category", (P_Category.Key ?? 0).ToString());
                    command.Parameters.AddWithValue("@category4", (P_Category4.Key ?? 0).ToString());
                    command.Parameters.AddWithValue("@saison", (P_Saison.Key ?? 0).ToString());
                    command.Parameters.AddWithValue("@fournisseur", (P_Fournisseur.Key ?? 0).ToString());
                    command.Parameters.AddWithValue("@produit", (P_Produit.Key ?? 0).ToString());
                    command.Parameters.AddWithValue("@produitreferencefournisseur", (P_ProduitReferenceFournisseur.Key ?? 0).ToString());
                    command.Parameters.AddWithValue("@qte", (P_Qte.Key ?? 0).ToString());
                    // Text keys (barcode, reference, operator) use "" rather than "0" for an unset
                    // value.
                    command.Parameters.AddWithValue("@barcode", (P_BarCode.Key ?? "").ToString());
                    command.Parameters.AddWithValue("@reference", (P_Reference.Key ?? "").ToString());
                    command.Parameters.AddWithValue("@operator", (P_Operator.Key ?? "").ToString());

                    // ExecuteNonQuery discards any rows the procedure returns, so nothing from
                    // this call feeds the lists directly.
                    command.ExecuteNonQuery();
                }

            }
            // The procedure is named bare: SQL Server runs a procedure named as the first
            // statement of a batch without EXEC.
            string query1 = "SP_RECUPCENTRALISATION_" + CscNetGalvalia.Domain;
            // ToList materializes every returned row, so all filtering, totals and grouping below
            // run in memory on the full result.
            List<statdetcticketview> lisstatdetcticketviews = ctx.Database.SqlQueryRaw<statdetcticketview>(query1).ToList();

            // The lower bound compares calendar dates against DebutDate; the upper bound is
            // DateTime.Now, so every ticket dated today or earlier passes.
            lisstatdetcticketviews = lisstatdetcticketviews.Where(x => x.isdeleted == false && x.dateticket.Date >= DebutDate.Date.Date && x.dateticket.Date <= DateTime.Now).ToList();

            // Only the totals for the current mode are filled; the others stay 0.
            decimal totalqte = 0;
            decimal? totalcmp = 0;
            decimal totalttcnet = 0;
            decimal? totalhtnet = 0;
            decimal? totalhtnetcmp = 0;

            // Picks the measure the shares are based on. "Chiffre d'affaires" contains "Chiffre"
            // and "d'affaires", giving "totalttcnet". A label with "Vente" but neither "TTC Net"
            // nor "d'affaires" gives "totalhtnet", and any other label gives "qte". Contains is
            // case-sensitive.
            string libperformance = PerformanceCommerciale.Contains("Vente") == true || PerformanceCommerciale.Contains("Chiffre") == true ? (((PerformanceCommerciale.Contains("TTC Net") || PerformanceCommerciale.Contains("d'affaires")) == true ? "totalttcnet" : "totalhtnet")) : "qte";

            // Uses the same test as libperformance, so revenue mode here always matches a
            // non-"qte" libperformance and totalqte stays 0 in that mode.
            if (PerformanceCommerciale.Contains("Vente") == true || PerformanceCommerciale.Contains("Chiffre") == true)
            {
                // Overall denominator for revenue shares. The shares below use totalttcnet even
                // when libperformance is "totalhtnet".
                totalttcnet = lisstatdetcticketviews.Sum(x => x.totalttcnet);
                // Summed in revenue mode but not read by the percentage calculations.
                totalhtnet = lisstatdetcticketviews.Sum(x => x.totalhtnet);
            }
            else
                totalqte = lisstatdetcticketviews.Sum(x => x.qte);


            // There is one row per site and product variant (produit2id). Quantities, stock and
            // totals are summed over the group, while labels, price, remise and produitid come
            // from its first line. In quantity mode the share is group qte / totalqte * 100, so 5
            // sold out of 200 gives 2.5. In revenue mode it is group totalttcnet / overall
            // totalttcnet * 100.
            List<synthesevente> list = lisstatdetcticketviews.GroupBy(x => new { x.siteid, x.produit2id }
                , (k, g) => new synthesevente
                {

                    indicateur2id = k.siteid,
                    indicateur2libelle = g.FirstOrDefault().sitelibelle,
                    indicateurid = k.produit2id,
                    remise = g.FirstOrDefault().remise,
                    indicateurlibelle = g.FirstOrDefault().libelle,
                    fournisseurlibelle = g.FirstOrDefault().fournisseurlibelle,
                    famillelibelle = g.FirstOrDefault().famillelibelle,
                    sousfamillelibelle = g.FirstOrDefault().sousfamillelibelle,
                    categorylibelle = g.FirstOrDefault().categorylibelle,
                    category4libelle = g.FirstOrDefault().category4libelle,
                    reference = g.FirstOrDefault().reference,
                    barcode2 = g.FirstOrDefault().barcode,
                    code = g.FirstOrDefault().code,
                    taillelibelle = g.FirstOrDefault().taillelibelle,
                    couleurlibelle = g.FirstOrDefault().couleurlibelle,
                    produit2id = k.produit2id,
                    produitid = g.FirstOrDefault().produitid,
                    qte = g.Sum(j => j.qte),
                    prixttc = g.FirstOrDefault().prixttc,
                    qtestock = g.Sum(j => j.qtestock),
                    totalttc = g.Sum(j => j.totalttc),
                    totalttcnet = g.Sum(j => j.totalttcnet),
                    totalhtnet = g.Sum(j => j.totalhtnet),
                    pourcentage= libperformance=="qte"?(totalqte == 0 ? 0 : g.Sum(j => j.qte) / totalqte * 100): (totalttcnet == 0 ? 0 : g.Sum(j => j.totalttcnet) / totalttcnet * 100),
                    sitelibelle = g.FirstOrDefault().sitelibelle,
                    siteid = g.FirstOrDefault().siteid
                }).ToList();


                // This sort matters: OrderByDescending is stable, so in the final list rows with
                // the same variant keep ascending site order.
                list = list.OrderBy(x => x.indicateur2id).ToList();

            // Final order is variant id descending, with sites ascending within a variant because
            // of the sort above.
            SViewModel.ListSynthese = list.OrderByDescending(x=> x.indicateurid).ToList();


            // Same projection grouped by supplier and variant. Rows with a null fournisseurid form
            // their own group per variant and show indicateur2id 0; siteid is not set here.
            // Because every row lands in exactly one group, the shares across the list add up to
            // 100 whenever the overall total is non-zero.
            List<synthesevente> listfou = lisstatdetcticketviews.GroupBy(x => new { x.fournisseurid, x.produit2id }
               , (k, g) => new synthesevente
               {
                   indicateur2id = k.fournisseurid ?? 0,
                   indicateur2libelle = g.FirstOrDefault().fournisseurlibelle,
                   indicateurid = k.produit2id,
                   remise = g.FirstOrDefault().remise,
                   indicateurlibelle = g.FirstOrDefault().libelle,
                   fournisseurlibelle = g.FirstOrDefault().fournisseurlibelle,
                   famillelibelle = g.FirstOrDefault().famillelibelle,
                   sousfamillelibelle = g.FirstOrDefault().sousfamillelibelle,
                   categorylibelle = g.FirstOrDefault().categorylibelle,
                   category4libelle = g.FirstOrDefault().category4libelle,
                   reference = g.FirstOrDefault().reference,
                   barcode2 = g.FirstOrDefault().barcode,
                   code = g.FirstOrDefault().code,
                   taillelibelle = g.FirstOrDefault().taillelibelle,
                   couleurlibelle = g.FirstOrDefault().couleurlibelle,
                   produit2id = k.produit2id,
                   produitid = g.FirstOrDefault().produitid,
                   qte = g.Sum(j => j.qte),
                   prixttc = g.FirstOrDefault().prixttc,
                   qtestock = g.Sum(j => j.qtestock),
                   totalttc = g.Sum(j => j.totalttc),
                   totalttcnet = g.Sum(j => j.totalttcnet),
                   totalhtnet = g.Sum(j => j.totalhtnet),
                   pourcentage = libperformance == "qte" ? (totalqte == 0 ? 0 : g.Sum(j => j.qte) / totalqte * 100) : (totalttcnet == 0 ? 0 : g.Sum(j => j.totalttcnet) / totalttcnet * 100),
                   sitelibelle = g.FirstOrDefault().sitelibelle
               }).ToList();

            // No secondary sort: within one variant, suppliers keep GroupBy's order of first
            // appearance in the filtered rows.
            SViewModel.ListSyntheseFou = listfou.OrderByDescending(x => x.indicateurid).ToList();


            // Grouped by category and variant; a null categoryid shows as 0. Shares use the same
            // overall totals, so with totalttcnet 600 a group summing 150 gets 25.
            List<synthesevente> listcat = lisstatdetcticketviews.GroupBy(x => new { x.categoryid, x.produit2id }
              , (k, g) => new synthesevente
              {
                  indicateur2id = k.categoryid ?? 0,
                  indicateur2libelle = g.FirstOrDefault().categorylibelle,
                  indicateurid = k.produit2id,
                  remise = g.FirstOrDefault().remise,
                  indicateurlibelle = g.FirstOrDefault().libelle,
                  fournisseurlibelle = g.FirstOrDefault().fournisseurlibelle,
                  famillelibelle = g.FirstOrDefault().famillelibelle,
                  sousfamillelibelle = g.FirstOrDefault().sousfamillelibelle,
                  categorylibelle = g.FirstOrDefault().categorylibelle,
                  category4libelle = g.FirstOrDefault().category4libelle,
                  reference = g.FirstOrDefault().reference,
                  barcode2 = g.FirstOrDefault().barcode,
                  code = g.FirstOrDefault().code,
                  taillelibelle = g.FirstOrDefault().taillelibelle,
                  couleurlibelle = g.FirstOrDefault().couleurlibelle,
                  produit2id = k.produit2id,
                  produitid = g.FirstOrDefault().produitid,
                  qte = g.Sum(j => j.qte),
                  prixttc = g.FirstOrDefault().prixttc,
                  qtestock = g.Sum(j => j.qtestock),
                  totalttc = g.Sum(j => j.totalttc),
                  totalttcnet = g.Sum(j => j.totalttcnet),
                  totalhtnet = g.Sum(j => j.totalhtnet),
                  pourcentage = libperformance == "qte" ? (totalqte == 0 ? 0 : g.Sum(j => j.qte) / totalqte * 100) : (totalttcnet == 0 ? 0 : g.Sum(j => j.totalttcnet) / totalttcnet * 100),
                  sitelibelle = g.FirstOrDefault().sitelibelle
              }).ToList();

            // Sorted by variant descending, with categories in first-appearance order within a
            // variant.
            SViewModel.ListSyntheseCat = listcat.OrderByDescending(x => x.indicateurid).ToList();

            // Grouped by category4 and variant; a null category4id shows as 0, with shares
            // computed as in the other groupings.
            List<synthesevente> listcat4 = lisstatdetcticketviews.GroupBy(x => new { x.category4id, x.produit2id }
             , (k, g) => new synthesevente
             {
                 indicateur2id = k.category4id ?? 0,
                 indicateur2libelle = g.FirstOrDefault().category4libelle,
                 indicateurid =  k.produit2id,
                 remise = g.FirstOrDefault().remise,
                 indicateurlibelle = g.FirstOrDefault().libelle,
                 fournisseurlibelle = g.FirstOrDefault().fournisseurlibelle,
                 famillelibelle = g.FirstOrDefault().famillelibelle,
                 sousfamillelibelle = g.FirstOrDefault().sousfamillelibelle,
                 categorylibelle = g.FirstOrDefault().categorylibelle,
                 category4libelle = g.FirstOrDefault().category4libelle,
                 reference = g.FirstOrDefault().reference,
                 barcode2 = g.FirstOrDefault().barcode,
                 code = g.FirstOrDefault().code,
                 taillelibelle = g.FirstOrDefault().taillelibelle,
                 couleurlibelle = g.FirstOrDefault().couleurlibelle,
                 produit2id = k.produit2id,
                 produitid = g.FirstOrDefault().produitid,
                 qte = g.Sum(j => j.qte),
                 prixttc = g.FirstOrDefault().prixttc,
                 qtestock = g.Sum(j => j.qtestock),
                 totalttc = g.Sum(j => j.totalttc),
                 totalttcnet = g.Sum(j => j.totalttcnet),
                 totalhtnet = g.Sum(j => j.totalhtnet),
                 pourcentage = libperformance == "qte" ? (totalqte == 0 ? 0 : g.Sum(j => j.qte) / totalqte * 100) : (totalttcnet == 0 ? 0 : g.Sum(j => j.totalttcnet) / totalttcnet * 100),
                 sitelibelle = g.FirstOrDefault().sitelibelle
             }).ToList();

            // Last of the four assignments; together with the others it replaces the view model's
            // lists wholesale on each call.
            SViewModel.ListSyntheseCat4 = listcat4.OrderByDescending(x => x.indicateurid).ToList();

        }

        /// <summary>
        /// Raises PropertyChanged for the given property name, with this control as the sender.
        /// </summary>
        void NotifyPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, and the check skips the call instead of
            // throwing NullReferenceException.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
