/*
 * Builds Entity Framework query projections that compute the cost of each component line of a
 * nomenclature, based on a product's purchase prices and the line's quantity. Each static method
 * takes an IQueryable of lines and returns a new IQueryable of freshly built nomenclaturedet
 * objects, so nothing runs until the caller enumerates it. GetfichesuivedetInfo picks one of three
 * pricing rules from the static mydbinit.modecout. It projects twice, so the second pass can
 * derive the TTC, per-unit and real costs from the cout made in the first pass. Any exception
 * thrown while building the query gives null.
 */
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    /// <summary>
    /// One component line of a nomenclature: which produit it uses, in what quantity, and the cost
    /// fields that the projections below fill in.
    /// </summary>
    public class nomenclaturedet
    {
        /// <summary>
        /// New lines start in phase 1 unless the caller assigns another phase.
        /// </summary>
        public nomenclaturedet()
        {
            phaseproductionid = 1;
        }

        [Key]
        public long nomenclaturedetid { get; set; }
        /// <summary>
        /// Foreign key to the parent nomenclature, whose qte and qteunitaire scale the per-unit
        /// costs below.
        /// </summary>
        public int nomenclatureid { get; set; }
        public virtual nomenclature? nomenclature { get; set; }
        public long produitid { get; set; }
        public virtual produit? produit { get; set; }  
        public decimal cout { get; set; }

        public decimal coutttc { get; set; }

        public decimal pourcentage { get; set; }
        public decimal qte { get; set; }
     
        public string? libelle { get; set; }
        public int priorite { get; set; }

        /// <summary>
        /// Nullable, so a line can have no phase even though the constructor sets 1.
        /// </summary>
        public int? phaseproductionid { get; set; }
        public virtual phaseproduction? phaseproduction { get; set; }

        /// <summary>
        /// Not stored in the database; only the projections in this class give it a value.
        /// </summary>
        [NotMapped]
        public decimal coutunitaire { get; set; }

        /// <summary>
        /// prixu times qte gives coutreel in every branch of GetfichesuivedetInfo.
        /// </summary>
        public decimal prixu { get; set; }
        public decimal prixuttc { get; set; }
        public decimal coutureel { get; set; }
        public decimal coututtcreel { get; set; }
        /// <summary>
        /// Not stored and not set by any projection here, so it keeps its default of zero in their
        /// results.
        /// </summary>
        [NotMapped]
        public decimal couttheo { get; set; }
        public decimal coutreel { get; set; }
        /// <summary>
        /// Not stored; GetfichesuivedetInfo copies it from produit.qtestock.
        /// </summary>
        [NotMapped]
        public decimal qtestock { get; set; }

        /// <summary>
        /// Prices each line at qte times pamp, or ht_achat when pamp is not positive, and attaches
        /// nomenclature data from GetnomenclatureInfo instead of the plain navigation.
        /// </summary>
        public static IQueryable<nomenclaturedet>? Getformule(IQueryable<nomenclaturedet> query, IQueryable<nomenclature> query2)
        {
            try
            {
                // Because the divisor is fixed at 1, coutunitaire always equals cout. For example,
                // qte 2 with pamp 5 gives 10 for both.
                decimal qqq = 1;
                var mynomenclature = nomenclature.GetnomenclatureInfo(query2);
                // Every field not listed here, such as prixu or coutttc, stays at its default in
                // the result.
                var lst = query.Select(x => new nomenclaturedet
                {
                    nomenclaturedetid = x.nomenclaturedetid,
                    nomenclatureid = x.nomenclatureid,
                    nomenclature = mynomenclature.Where(y => y.nomenclatureid == x.nomenclatureid).FirstOrDefault(),
                    produitid = x.produitid,
                    produit = x.produit,
                    qte = x.qte,
                    pourcentage = x.pourcentage,
                    cout = x.qte * (x.produit.pamp > 0 ? x.produit.pamp : x.produit.ht_achat),
                    coutunitaire = x.qte * (x.produit.pamp > 0 ? x.produit.pamp : x.produit.ht_achat) / qqq,
                    phaseproductionid = x.phaseproductionid,
                    phaseproduction = x.phaseproduction,
                    priorite = x.priorite
                });
           
                    // Select is deferred, so errors that show up when the query is enumerated
                    // happen outside this try.
                    return lst;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Same pricing as Getformule, but coutunitaire is cout divided by myqte, for example the
        /// batch size being costed.
        /// </summary>
        public static IQueryable<nomenclaturedet>? GetfichesuivedetInfo2(IQueryable<nomenclaturedet> query, decimal myqte = 0)
        {
            try
            {
                decimal qqq = myqte;
                // A zero or negative quantity falls back to 1 so the division stays defined. For
                // example, myqte 4, qte 2 and price 5 give cout 10 and coutunitaire 2.5.
                if(qqq <= 0)
                {
                    qqq = 1;
                }
                var lst = query.Select(x => new nomenclaturedet
                {
                    nomenclaturedetid = x.nomenclaturedetid,
                    nomenclatureid = x.nomenclatureid,
                    nomenclature = x.nomenclature,
                    produitid = x.produitid,
                    produit = x.produit,
                    qte = x.qte,
                    pourcentage = x.pourcentage,
                   cout = x.qte * (x.produit.pamp > 0 ? x.produit.pamp : x.produit.ht_achat),
                    coutunitaire = x.qte * (x.produit.pamp > 0 ? x.produit.pamp : x.produit.ht_achat) / qqq,
                    phaseproductionid = x.phaseproductionid,
                    phaseproduction = x.phaseproduction,
                    priorite = x.priorite
                });

                return lst;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// The cost rule depends on mydbinit.modecout: 0, 1, or any other value. Each branch does a
        /// first Select for cout and coutreel, then a second Select that reads those values back to
        /// get coutttc, coutunitaire and coutureel.
        /// </summary>
        public static IQueryable<nomenclaturedet>? GetfichesuivedetInfo(IQueryable<nomenclaturedet> query)
        {
            try
            {
                var lst1 = query;
                

                // Mode 0: when pamp is positive, the price is dernachat. Otherwise it is ht_achat
                // less remise_achat percent, rounded to 3 decimals. For example, ht_achat 10 with
                // remise 5 gives 9.5.
                if (mydbinit.modecout == 0)
                {

                   var lst = lst1.Select(x => new nomenclaturedet
                    {
                        nomenclaturedetid = x.nomenclaturedetid,
                        nomenclatureid = x.nomenclatureid,
                        nomenclature = x.nomenclature,
                        produitid = x.produitid,
                        produit = x.produit,
                        qte = x.qte,
                        pourcentage = x.pourcentage,
                        prixu = x.prixu,
                        prixuttc = x.prixuttc,
                        coutreel = x.prixu * x.qte,

                        cout = (x.produit.pamp > 0 ? x.produit.dernachat : Convert.ToDecimal(Math.Round(x.produit.ht_achat * (1 - (x.produit.remise_achat / 100)), 3))) * x.qte,
                        phaseproductionid = x.phaseproductionid,
                        phaseproduction = x.phaseproduction,
                        priorite = x.priorite,
                        qtestock = x.produit.qtestock,
                    });

                     // coutttc adds dcachat and fodecachat as one percentage, then tvaachat as
                     // another. For example, cout 100 with 1, 0 and 19 gives 100 × 1.01 × 1.19 =
                     // 120.19. coutunitaire divides by nomenclature.qte when it is positive and
                     // multiplies by qteunitaire when that is positive. For example, cout 120, qte
                     // 10 and qteunitaire 2 give 24.
                     lst = lst.Select(x => new nomenclaturedet
                    {
                        nomenclaturedetid = x.nomenclaturedetid,
                        nomenclatureid = x.nomenclatureid,
                        nomenclature = x.nomenclature,
                        produitid = x.produitid,
                        produit = x.produit,
                        qte = x.qte,
                        pourcentage = x.pourcentage,
                        prixu = x.prixu,
                        prixuttc = x.prixuttc,
                        coutreel = x.prixu * x.qte,

                        cout = x.cout,
                        coutttc = x.cout * (1 + (((x.produit.dcachat + x.produit.fodecachat)) / 100)) * (1 + ((x.produit.tvaachat) / 100)),
                        phaseproductionid = x.phaseproductionid,
                        phaseproduction = x.phaseproduction,
                        priorite = x.priorite,

                        coutunitaire = (x.nomenclature.qte > 0 ? x.cout / x.nomenclature.qte : x.cout) * (x.nomenclature.qteunitaire > 0 ? x.nomenclature.qteunitaire : 1),
                        coutureel = (x.nomenclature.qte > 0 ? x.coutreel / x.nomenclature.qte : x.coutreel) * (x.nomenclature.qteunitaire > 0 ? x.nomenclature.qteunitaire : 1),
                        qtestock = x.qtestock,

                    });

                    return lst;
                }

                // Mode 1: a produit with typeproduitid 5 is priced at cout_revient. Other products
                // use dernachat when it is positive, or else the discounted ht_achat. This branch
                // rounds its costs to 3 decimals.
                if (mydbinit.modecout == 1)
                {

                    var lst = lst1.Select(x => new nomenclaturedet
                    {
                        nomenclaturedetid = x.nomenclaturedetid,
                        nomenclatureid = x.nomenclatureid,
                        nomenclature = x.nomenclature,
                        produitid = x.produitid,
                        produit = x.produit,
                        qte = x.qte,
                        pourcentage = x.pourcentage,
                        prixu = x.prixu,
                        prixuttc = x.prixuttc,
                        coutreel = Math.Round(x.prixu * x.qte, 3),

                        cout = Math.Round((x.produit.typeproduitid == 5 ? x.produit.cout_revient : (x.produit.dernachat > 0 ? x.produit.dernachat : Convert.ToDecimal(Math.Round(x.produit.ht_achat * (1 - (x.produit.remise_achat / 100)), 3)))) * x.qte, 3),
                        phaseproductionid = x.phaseproductionid,
                        phaseproduction = x.phaseproduction,
                        priorite = x.priorite,
                        qtestock = x.produit.qtestock,

                    });


                    // Same derivation as mode 0, but coutreel, coutttc, coutunitaire and coutureel
                    // are each rounded to 3 decimals.
                    lst = lst.Select(x => new nomenclaturedet
                    {
                        nomenclaturedetid = x.nomenclaturedetid,
                        nomenclatureid = x.nomenclatureid,
                        nomenclature = x.nomenclature,
                        produitid = x.produitid,
                        produit = x.produit,
                        qte = x.qte,
                        pourcentage = x.pourcentage,
                        prixu = x.prixu,
                        prixuttc = x.prixuttc,
                        coutreel = Math.Round(x.prixu * x.qte, 3),

                        cout = x.cout,
                        coutttc = Math.Round(x.cout * (1 + (((x.produit.dcachat + x.produit.fodecachat)) / 100)) * (1 + ((x.produit.tvaachat) / 100)), 3),
                        phaseproductionid = x.phaseproductionid,
                        phaseproduction = x.phaseproduction,
                        priorite = x.priorite,
                        coutunitaire = Math.Round((x.nomenclature.qte > 0 ? x.cout / x.nomenclature.qte : x.cout) * (x.nomenclature.qteunitaire > 0 ? x.nomenclature.qteunitaire : 1), 3),
                        coutureel = Math.Round((x.nomenclature.qte > 0 ? x.coutreel / x.nomenclature.qte : x.coutreel) * (x.nomenclature.qteunitaire > 0 ? x.nomenclature.qteunitaire : 1), 3),
                        qtestock = x.qtestock

                    });


                    return lst;
                }

                // Any other mode prefers the discounted ht_achat when it is positive and falls
                // back to dernachat. pamp is not consulted.
                var lst2 = lst1.Select(x => new nomenclaturedet
                {
                    nomenclaturedetid = x.nomenclaturedetid,
                    nomenclatureid = x.nomenclatureid,
                    nomenclature = x.nomenclature,
                    produitid = x.produitid,
                    produit = x.produit,
                    qte = x.qte,
                    pourcentage = x.pourcentage,
                    prixu = x.prixu,
                    prixuttc = x.prixuttc,
                    coutreel = x.prixu * x.qte,

                    cout = (Convert.ToDecimal(Math.Round(x.produit.ht_achat * (1 - (x.produit.remise_achat / 100)), 3)) > 0 ? Convert.ToDecimal(Math.Round(x.produit.ht_achat * (1 - (x.produit.remise_achat / 100)), 3)) : x.produit.dernachat) * x.qte,
                    phaseproductionid = x.phaseproductionid,
                    phaseproduction = x.phaseproduction,
                    priorite = x.priorite,
                    qtestock = x.produit.qtestock
                });

                // Same unrounded second pass as mode 0, based on this branch's cout.
                lst2 = lst2.Select(x => new nomenclaturedet
                {
                    nomenclaturedetid = x.nomenclaturedetid,
                    nomenclatureid = x.nomenclatureid,
                    nomenclature = x.nomenclature,
                    produitid = x.produitid,
                    produit = x.produit,
                    qte = x.qte,
                    pourcentage = x.pourcentage,
                    prixu = x.prixu,
                    prixuttc = x.prixuttc,
                    coutreel = x.prixu * x.qte,

                    cout = x.cout,
                    coutttc = x.cout * (1 + (((x.produit.dcachat + x.produit.fodecachat)) / 100)) * (1 + ((x.produit.tvaachat) / 100)),
                    phaseproductionid = x.phaseproductionid,
                    phaseproduction = x.phaseproduction,
                    priorite = x.priorite,
                    coutunitaire = (x.nomenclature.qte > 0 ? x.cout / x.nomenclature.qte : x.cout) * (x.nomenclature.qteunitaire > 0 ? x.nomenclature.qteunitaire : 1),
                    coutureel = (x.nomenclature.qte > 0 ? x.coutreel / x.nomenclature.qte : x.coutreel) * (x.nomenclature.qteunitaire > 0 ? x.nomenclature.qteunitaire : 1),
                    qtestock = x.qtestock

                });
                return lst2;
            }
            catch (Exception)
            {
                // Callers get null rather than an exception, so they must check for it before
                // composing further.
                return null;
            }
        }
    }
}
