/*
 * Builds deferred LINQ projections over packaging formula rows, which link a product and a
 * quantity to a nomenclature, and fills in their costs. Each static method wraps the incoming
 * query in a Select, so nothing runs until the caller enumerates the result. A row's cost is qte
 * times a unit price taken from the product's pamp, ht_achat, dernachat or discounted ht_achat. If
 * building the projection throws, the method returns null, so callers must check for it.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using static System.Convert;
using static System.Math;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using DevExpress.Mvvm.ModuleInjection;
namespace Galvalia.Model
{
    public class formuleemballage
    {
        /// <summary>
        /// The nomenclature for each row comes from the GetnomenclatureInfo query, matched on
        /// nomenclatureid; the first match is used, or null if there is none.
        /// </summary>
        public static IQueryable<formuleemballage> Getformule(IQueryable<formuleemballage> query, IQueryable<nomenclature> query2)
        {
            try
            {
                // The divisor is fixed at 1, so coutunitaire here equals the computed cout of the
                // row.
                decimal qqq = 1;
                // The nomenclature query is built once and then referenced inside the projection,
                // so the lookup becomes part of the same expression.
                var mynomenclature = Model.nomenclature.GetnomenclatureInfo(query2);
                return query.Select(x => new formuleemballage
                {
                    formuleemballageid = x.formuleemballageid,
                    nomenclatureid = x.nomenclatureid,
                    nomenclature = mynomenclature.Where(y => y.nomenclatureid == x.nomenclatureid).FirstOrDefault(),
                    produitid = x.produitid,
                    produit = x.produit,
                    qte = x.qte,
                    pourcentage = x.pourcentage,
                    cout = x.qte * (x.produit.pamp > 0 ? x.produit.pamp : x.produit.ht_achat),
                    coutunitaire = x.qte * (x.produit.pamp > 0 ? x.produit.pamp : x.produit.ht_achat) / qqq,
                    priorite = x.priorite,
                });
            }
            catch (Exception ex)
            {
                return null;
            }
            
        }
        /// <summary>
        /// The computed cost is divided by the caller's quantity; for example, with qte 2, pamp 5
        /// and myqte 4, cout is 10 and coutunitaire is 2.5.
        /// </summary>
        public static IQueryable<formuleemballage> GetfichesuivedetInfo2(IQueryable<formuleemballage> query, decimal myqte)
        {
            try
            {
                decimal qqq = myqte;
                // A zero or negative quantity becomes 1 to avoid dividing by zero, so coutunitaire
                // then equals cout.
                if (qqq <= 0) { qqq = 1; }
                return query.Select(x => new formuleemballage
                {
                    formuleemballageid = x.formuleemballageid,
                    nomenclatureid = x.nomenclatureid,
                    nomenclature = x.nomenclature,
                    produitid = x.produitid,
                    produit = x.produit,
                    qte = x.qte,
                    pourcentage = x.pourcentage,
                    cout = x.qte * (x.produit.pamp > 0 ? x.produit.pamp : x.produit.ht_achat),
                    coutunitaire = x.qte * (x.produit.pamp > 0 ? x.produit.pamp : x.produit.ht_achat) / qqq,
                    priorite = x.priorite,
                });
            }
            catch (Exception ex)
            {
                return null;
            }
            
        }
        /// <summary>
        /// This is a two-stage projection: the first stage computes cout, and the second stage
        /// derives the unit and tax-inclusive costs from it.
        /// </summary>
        public static IQueryable<formuleemballage> GetfichesuivedetInfo(IQueryable<formuleemballage> query)
        {

            try
            {
                IQueryable<formuleemballage> query2;
                // The price depends on mydbinit.modecout. Mode 0 uses pamp if it is positive,
                // otherwise ht_achat less remise_achat percent, rounded to 3 decimals. Mode 1 uses
                // dernachat with the same fallback. Any other mode uses the discounted price if it
                // is positive, otherwise dernachat. For example, ht_achat 10 with remise 20 gives
                // 8.000, and qte 3 then gives cout 24.
                query2 = query.Select(x =>
                    new formuleemballage
                    {
                        formuleemballageid = x.formuleemballageid,
                        nomenclatureid = x.nomenclatureid,
                        nomenclature = x.nomenclature,
                        produitid = x.produitid,
                        produit = x.produit,
                        qte = x.qte,
                        pourcentage = x.pourcentage,
                        cout = (mydbinit.modecout == 0) ? x.qte * ((x.produit.pamp > 0) ? x.produit.pamp : Convert.ToDecimal(Math.Round(x.produit.ht_achat * (1 - (x.produit.remise_achat / 100)), 3))) :
                           (mydbinit.modecout == 1) ? x.qte * ((x.produit.dernachat > 0) ? x.produit.dernachat : Convert.ToDecimal(Math.Round(x.produit.ht_achat * (1 - (x.produit.remise_achat / 100)), 3))) :
                           x.qte * ((Convert.ToDecimal(Math.Round(x.produit.ht_achat * (1 - (x.produit.remise_achat / 100)), 3)) > 0) ? Convert.ToDecimal(Math.Round(x.produit.ht_achat * (1 - (x.produit.remise_achat / 100)), 3)) : x.produit.dernachat),
                        priorite = x.priorite,
                        prixu = x.prixu,
                        prixuttc = x.prixuttc,
                        coutureel = x.coutureel,
                        coututtcreel = x.coututtcreel,
                    });
                // coutunitaire is cout divided by nomenclature.qte (or cout unchanged if qte is
                // not positive), times qteunitaire (or 1), rounded to 3 decimals; 24 / 12 × 2
                // gives 4. coutttc adds dcachat plus fodecachat percent, then tvaachat percent: 24
                // × 1.01 × 1.19 gives 28.846.
                return query2.Select(x =>
                    new formuleemballage
                    {
                        formuleemballageid = x.formuleemballageid,
                        nomenclatureid = x.nomenclatureid,
                        nomenclature = x.nomenclature,
                        produitid = x.produitid,
                        produit = x.produit,
                        qte = x.qte,
                        pourcentage = x.pourcentage,
                        cout = x.cout,
                        coutunitaire = Math.Round(((x.nomenclature.qte > 0) ? (x.cout / x.nomenclature.qte) : x.cout) * ((x.nomenclature.qteunitaire > 0) ? x.nomenclature.qteunitaire : 1), 3),
                        priorite = x.priorite,
                        coutttc = Math.Round(((x.cout) * (1 + ((x.produit.dcachat + (x.produit.fodecachat)) / 100))) * (1 + (x.produit.tvaachat / 100)), 3),
                        prixu = x.prixu,
                        prixuttc = x.prixuttc,
                        coutureel = x.coutureel,
                        coututtcreel = x.coututtcreel,
                    });
            }
            catch (Exception ex)
            {
                return null;
            }
        }


        [Key]
        public long formuleemballageid { get; set; }
        public int nomenclatureid { get; set; }
        public virtual nomenclature nomenclature { get; set; }
        
        public long produitid { get; set; }
        public virtual produit produit { get; set; }

        /// <summary>
        /// These methods overwrite the stored value with a freshly computed cost.
        /// </summary>
        public decimal cout { get; set; }
        public decimal pourcentage { get; set; }
        public decimal qte { get; set; }
        public string libelle { get; set; }
        public int priorite { get; set; }
        /// <summary>
        /// coutunitaire is not stored in the database and only holds a value after one of the
        /// projections above has filled it.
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
