/*
 * Represents one line of a fiche version in Entity Framework Core, pointing at either a product or
 * a sample, with quantities, cost, priority and production phase. The two static helpers take an
 * existing query and project each row into a new instance that fills the computed, unmapped
 * members: cost, unit cost and display name. The first helper also left-joins stock quantities and
 * orders by production phase; the second only projects. Both return null if an exception is
 * thrown.
 */
using DevExpress.Mvvm;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace Galvalia.Model
{
    public class fichesuiveuseversiondet
    {
        /// <summary>
        /// Keeps every detail row even when no stock row matches its product, because the join is a
        /// left join. If several stock rows share a produitid, the detail row appears once per
        /// match.
        /// </summary>
        public static IQueryable<fichesuiveuseversiondet> GetfichesuiveversiondetInfo(IQueryable<fichesuiveuseversiondet> query, IQueryable<stock> querystock)
        {
            try
            {
            // The stock query is reshaped by GetstockInfo2 before the join, so the join and
            // qtestock read that method's output rather than the raw query passed in.
            IQueryable<stock> querystock2 = stock.GetstockInfo2(querystock);

            // GroupJoin followed by SelectMany over DefaultIfEmpty gives the left join; a missing
            // stock row arrives as null m, and qtestock then becomes 0.
            return query.GroupJoin(
                          querystock2,
                          x => x.produitid,
                          detail => detail.produitid,
                          (x, Details) => new { x, Details }
                      )
                      .SelectMany(
                          joined => joined.Details.DefaultIfEmpty(),
                          (joined, m) => new
                          {
                              fichesuiveuseversiondetid = joined.x.fichesuiveuseversiondetid,
                              fichesuiveuseversionid = joined.x.fichesuiveuseversionid,
                              fichesuiveuseversion = joined.x.fichesuiveuseversion,
                              produitid = joined.x.produitid,
                              produit = (joined.x.produitid != null ? joined.x.produit : null),
                              echantillonid = joined.x.echantillonid,
                              echantillon = (joined.x.echantillonid != null ? joined.x.echantillon : null),
                              qte = joined.x.qte,
                              pourcentage = joined.x.pourcentage,
                              qtereel = joined.x.qtereel,
                              qtestock = (m == null ? 0M : m.qtestock),
                              cout =
                          (joined.x.qte * (joined.x.produit.pamp > 0 ? joined.x.produit.pamp : joined.x.produit.ht_achat)),
                              phaseproductionid = joined.x.phaseproductionid,
                              phaseproduction = joined.x.phaseproduction,
                              priorite = joined.x.priorite,
                              coutunitaire = (joined.x.fichesuiveuseversion.qte > 0 ? joined.x.cout / joined.x.fichesuiveuseversion.qte : joined.x.cout),
                              designation = (joined.x.produitid != null ? joined.x.produit.produitlibelle : joined.x.echantillon.libelle)
                          }
                      )
                      .Select(x => new fichesuiveuseversiondet
                      {
                          fichesuiveuseversiondetid = x.fichesuiveuseversiondetid,
                          fichesuiveuseversionid = x.fichesuiveuseversionid,
                          fichesuiveuseversion = x.fichesuiveuseversion,
                          produitid = x.produitid,
                          produit = x.produit,
                          echantillonid = x.echantillonid,
                          echantillon = x.echantillon,
                          qte = x.qte,
                          pourcentage = x.pourcentage,
                          qtereel = x.qtereel,
                          qtestock = x.qtestock,
                          cout = (x.produitid != null ? x.qte * (x.produit.pamp > 0 ? x.produit.pamp : x.produit.ht_achat) : 0),
                          phaseproductionid = x.phaseproductionid,
                          phaseproduction = x.phaseproduction,
                          priorite = x.priorite,
                          coutunitaire = (x.fichesuiveuseversion.qte > 0 ? x.cout / x.fichesuiveuseversion.qte : x.cout),
                          designation = (x.produitid != null ? x.produit.produitlibelle : x.echantillon.libelle),
                      })
                      .OrderBy(x => x.phaseproductionid);
            }
            catch (Exception EX)
            {
                // Callers get null instead of a query when an exception is thrown, so they must
                // check for null before composing further.
                return null;
            }
        }

        /// <summary>
        /// Projects rows without joining stock, so qtestock is copied from the source as is. Unlike
        /// the other overload, this one copies libelle, does not assign the fichesuiveuseversion
        /// navigation and does not sort.
        /// </summary>
        public static IQueryable<fichesuiveuseversiondet> GetfichesuiveversiondetInfo(IQueryable<fichesuiveuseversiondet> query)
        {
            try
            {
                return query
                          .Select(x => new fichesuiveuseversiondet
                                       {
                                           fichesuiveuseversiondetid = x.fichesuiveuseversiondetid,
                                           fichesuiveuseversionid = x.fichesuiveuseversionid,
                                           produitid = x.produitid,
                                           produit = (x.produitid != null ? x.produit : null),
                                           echantillonid = x.echantillonid,
                                           echantillon = (x.echantillonid != null ? x.echantillon : null),
                                           qte = x.qte,
                                           pourcentage = x.pourcentage,
                                           qtereel = x.qtereel,
                                           qtestock = x.qtestock,
                                           libelle = x.libelle,
                                           cout = (x.produitid != null ?  x.qte * (x.produit.pamp > 0 ? x.produit.pamp : x.produit.ht_achat) : 0),
                                           phaseproductionid = x.phaseproductionid,
                                           phaseproduction = x.phaseproduction,
                                           priorite = x.priorite,
                                           coutunitaire = (x.fichesuiveuseversion.qte > 0 ? (x.produitid != null ? x.qte * (x.produit.pamp > 0 ? x.produit.pamp : x.produit.ht_achat) : 0) / x.fichesuiveuseversion.qte : (x.produitid != null ? x.qte * (x.produit.pamp > 0 ? x.produit.pamp : x.produit.ht_achat) : 0)),
                                           designation = (x.produitid != null ? x.produit.produitlibelle : x.echantillon.libelle),
                                       });
            }
            catch (Exception EX)
            {
                return null;
            }
        }

        [Key]
        public long fichesuiveuseversiondetid { get; set; }
        public long fichesuiveuseversionid { get; set; }
        public virtual fichesuiveuseversion fichesuiveuseversion { get; set; }
        /// <summary>
        /// Either produitid or echantillonid identifies what the line uses. The helpers take the
        /// product label for designation when produitid is set, and otherwise the sample label.
        /// </summary>
        public long? produitid { get; set; }
            
        public virtual produit produit { get; set; }

        public long? echantillonid { get; set; }

        public virtual echantillon echantillon { get; set; }

        public decimal pourcentage { get; set; }
        public decimal qte { get; set; }
        public decimal qtereel { get; set; }
        /// <summary>
        /// The helpers replace the stored value with qte times the product price whenever they
        /// project rows.
        /// </summary>
        public decimal cout { get; set; }
        public string libelle { get; set; }
        public int priorite { get; set; }
        public int? phaseproductionid { get; set; }

        public virtual phaseproduction phaseproduction { get; set; }

        /// <summary>
        /// Not stored in the database; only the static helpers fill it, so it stays 0 on rows
        /// loaded directly.
        /// </summary>
        [NotMapped]
        public decimal coutunitaire { get; set; }


        /// <summary>
        /// Not stored; it holds stock on hand only after the stock-joining overload runs.
        /// </summary>
        [NotMapped]
        public decimal qtestock { get; set; }


        /// <summary>
        /// Not stored; it holds the product or sample label chosen by the helpers.
        /// </summary>
        [NotMapped]
        public string designation { get; set; }
    }
}
