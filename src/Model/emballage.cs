/*
 * Holds a packaging line that ties a quantity of a product to a fichesuiveuse, and builds queries
 * that project these lines with computed costs. Each static method takes an IQueryable of lines
 * and returns a new projection in which cout is qte times a product unit price, and coutunitaire
 * spreads that cost over a quantity. The methods differ in the price they pick and in the divisor:
 * a fixed 1, a quantity from the caller, or the sheet's own quantities. Queries are deferred, so
 * each try block only covers building the query, and a failure there returns null.
 */
using Dapper;
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Linq.Expressions;

namespace Galvalia.Model
{
    public class emballage
    {
    




        /// <summary>
        /// Attaches to each line the sheet from the projected sheet query with the same
        /// fichesuiveuseid, or null when no sheet matches. The unit price is pamp when positive,
        /// otherwise ht_achat: qte 3 with pamp 0 and ht_achat 4 gives cout 12.
        /// </summary>
        public static System.Linq.IQueryable<Galvalia.Model.emballage> Getformule(System.Linq.IQueryable<Galvalia.Model.emballage> query, System.Linq.IQueryable<Galvalia.Model.fichesuiveuse> query2)
{
            try
            {
                var mynomenclature = Galvalia.Model.fichesuiveuse.GetfichesuiveuseInfo(query2);
                // The divisor is fixed at 1, so coutunitaire equals the computed cout.
                decimal qqq = 1;
                // coutunitaire repeats the cost computed in the same initializer,
                // so coutunitaire follows the new cout.
                return query.Select(x => new Galvalia.Model.emballage { emballageid = x.emballageid, fichesuiveuseid = x.fichesuiveuseid, fichesuiveuse = mynomenclature.FirstOrDefault(y => y.fichesuiveuseid == x.fichesuiveuseid), produitid = x.produitid, produit = x.produit, qte = x.qte, pourcentage = x.pourcentage, cout = x.qte * (x.produit.pamp > 0 ? x.produit.pamp : x.produit.ht_achat), coutunitaire = x.qte * (x.produit.pamp > 0 ? x.produit.pamp : x.produit.ht_achat) / qqq, priorite = x.priorite });
            }catch(System.Exception ex)
            {
                return null;
            }
     }




    public static System.Linq.IQueryable<emballage> GetfichesuivedetInfo2(System.Linq.IQueryable<Galvalia.Model.emballage> query,decimal myqte)
        {
            try
            {

                decimal qqq = myqte;
                // A quantity of zero or below falls back to 1, so the division never divides by
                // zero: cout 10 with myqte 4 gives coutunitaire 2.5, and with myqte 0 it gives 10.
                if (qqq <= 0)
                {
                    qqq = 1;
                }
                // coutunitaire reads the value computed beside it, not the stored cout.
                return query.Select(x => new Galvalia.Model.emballage { emballageid = x.emballageid, fichesuiveuseid = x.fichesuiveuseid, fichesuiveuse = x.fichesuiveuse, produitid = x.produitid, produit = x.produit, qte = x.qte, pourcentage = x.pourcentage, cout = x.qte * (x.produit.pamp > 0 ? x.produit.pamp : x.produit.ht_achat), coutunitaire = x.qte * (x.produit.pamp > 0 ? x.produit.pamp : x.produit.ht_achat) / qqq, priorite = x.priorite });
            }
            catch (System.Exception ex)
            {
                return null;
            }
        }















        public static System.Linq.IQueryable<emballage> GetfichesuivedetInfo(System.Linq.IQueryable<Galvalia.Model.emballage> query)
        {
            try
            {
                // The price depends on mydbinit.modecout. Mode 0 takes pamp and mode 1 takes
                // dernachat, each falling back to ht_achat net of the remise_achat percent,
                // rounded to 3 places. Any other mode takes that net price first and falls back to
                // dernachat. For example, ht_achat 10 with remise_achat 20 gives a net price of
                // 8.000.
                var d = query.Select(x => new Galvalia.Model.emballage {  emballageid=x.emballageid ,fichesuiveuseid = x.fichesuiveuseid, fichesuiveuse = x.fichesuiveuse, produitid = x.produitid, produit = x.produit, qte = x.qte, pourcentage = x.pourcentage, cout = mydbinit.modecout == 0 ? (x.qte * (x.produit.pamp > 0 ? x.produit.pamp : Convert.ToDecimal(Math.Round(x.produit.ht_achat * (1 - (x.produit.remise_achat / 100)), 3)))) : (mydbinit.modecout == 1 ? (x.qte * (x.produit.dernachat> 0 ? x.produit.dernachat : Convert.ToDecimal(Math.Round(x.produit.ht_achat * (1 - (x.produit.remise_achat / 100)), 3)))) : x.qte * (Convert.ToDecimal(Math.Round(x.produit.ht_achat * (1 - (x.produit.remise_achat / 100)), 3)) > 0 ? Convert.ToDecimal(Math.Round( x.produit.ht_achat * (1 - (x.produit.remise_achat / 100)),3)) : x.produit.dernachat)), priorite = x.priorite, coutureel = x.coutureel, coututtcreel = x.coututtcreel, coutttc = x.coutttc });
                // A second projection divides cout by qtereel, else by qte, else leaves it
                // undivided, then multiplies by qteunitaire when positive and rounds to 3 places:
                // cout 12, qtereel 0, qte 4 and qteunitaire 2 give 6.000.
                return d.Select(x => new Galvalia.Model.emballage { emballageid = x.emballageid, fichesuiveuseid = x.fichesuiveuseid, fichesuiveuse = x.fichesuiveuse, produitid = x.produitid, produit = x.produit, qte = x.qte, pourcentage = x.pourcentage, cout = x.cout, coutunitaire = Math.Round((x.fichesuiveuse.qtereel > 0 ? x.cout / x.fichesuiveuse.qtereel : (x.fichesuiveuse.qte > 0 ? x.cout / x.fichesuiveuse.qte : x.cout)) * (x.fichesuiveuse.qteunitaire > 0 ? x.fichesuiveuse.qteunitaire : 1), 3), priorite = x.priorite, coutttc = x.coutttc, prixu = x.prixu, prixuttc = x.prixuttc, coutureel = x.coutureel, coututtcreel = x.coututtcreel });

            }
            catch (System.Exception ex)
            {
                return null;
            }
            }

        /// <summary>
        /// The divisor comes from the sheet: qtereel when positive, else qte, else the cost is kept
        /// undivided. For example, qte 2 at pamp 5 with qtereel 4 gives cout 10 and coutunitaire
        /// 2.5.
        /// </summary>
        public static System.Linq.IQueryable<emballage> GetLastEmballages(System.Linq.IQueryable<emballage> query, fichesuiveuse query2)
        {



            // The filter runs after the projection and keeps only lines of the given sheet;
            // coutunitaire uses the computed cout.
            return query.Select(x => new Galvalia.Model.emballage { emballageid = x.emballageid, fichesuiveuseid = x.fichesuiveuseid, fichesuiveuse = x.fichesuiveuse, produitid = x.produitid, produit = x.produit, qte = x.qte, pourcentage = x.pourcentage, cout = x.qte * (x.produit.pamp > 0 ? x.produit.pamp : x.produit.ht_achat), coutunitaire = (x.fichesuiveuse.qtereel > 0 ? x.qte * (x.produit.pamp > 0 ? x.produit.pamp : x.produit.ht_achat) / x.fichesuiveuse.qtereel : (x.fichesuiveuse.qte > 0 ? x.qte * (x.produit.pamp > 0 ? x.produit.pamp : x.produit.ht_achat) / x.fichesuiveuse.qte : x.qte * (x.produit.pamp > 0 ? x.produit.pamp : x.produit.ht_achat))), priorite = x.priorite }).Where(x => x.fichesuiveuseid == query2.fichesuiveuseid);

        }



















        [Key]
        public long emballageid { get; set; }

        public long fichesuiveuseid { get; set; }
        public virtual Galvalia.Model.fichesuiveuse fichesuiveuse { get; set; }

        public long produitid { get; set; }
        public virtual Galvalia.Model.produit produit { get; set; }

        /// <summary>
        /// Stored cost, which the projections recompute from qte and the product price rather than
        /// read.
        /// </summary>
        public decimal cout { get; set; }
        public decimal pourcentage { get; set; }
        

        public decimal qte { get; set; }

        public string libelle { get; set; }

        public int priorite { get; set; }

        public bool confirme { get; set; }

        public int siteid { set; get; }
        public virtual site site { get; set; }


        /// <summary>
        /// Not stored in the database, so it holds a value only in the results of the projections
        /// above.
        /// </summary>
        [NotMapped]
        public decimal coutunitaire { get; set; }
        public decimal coutttc { get; set; }
        public decimal prixu { get; set; }
        public decimal prixuttc { get; set; }
        public decimal coutureel { get; set; }
        public decimal coututtcreel { get; set; }
    }
}
