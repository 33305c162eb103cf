/*
 * Entity Framework Core entity for a detail row that ties a parent nomenclatureessai to either a
 * produit or an echantillon, with quantity, percentage, unit price, production phase and priority.
 * Three static helpers take an IQueryable of these rows and project each row into a new instance
 * whose computed, NotMapped fields (designation, chemical name, costs) are filled in. The
 * projections are deferred, so the queries run only when the caller enumerates them. Errors raised
 * at that point surface outside these try blocks.
 */
namespace Galvalia.Model;

using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

public class nomenclatureessaidet
{
    /// <summary>
    /// Builds cost rows: each row gets its parent from
    /// nomenclatureessai.GetnomenclatureessaiInfo(query2), matched by nomenclatureessaiid. Its cost
    /// is qte times the product's pamp, or times ht_achat when pamp is not positive. For example,
    /// qte 2 with pamp 0 and ht_achat 5 gives cout 10.
    /// </summary>
    public static IQueryable<nomenclatureessaidet> Getformule(IQueryable<nomenclatureessaidet> query, IQueryable<nomenclatureessai> query2) 
    {
        try
        {
            var mynomenclatureessai = nomenclatureessai.GetnomenclatureessaiInfo(query2);
            // The divisor is fixed at 1, so coutunitaire always equals cout in this projection.
            decimal qqq = 1;
            var mysel = query.Select(x => new nomenclatureessaidet{
                                 nomenclatureessaidetid=x.nomenclatureessaidetid ,
                                 nomenclatureessaiid=x.nomenclatureessaiid ,
                                 nomenclatureessai=mynomenclatureessai.FirstOrDefault(y => y.nomenclatureessaiid==x.nomenclatureessaiid) ,
                                 produitid=x.produitid ,
                                 produit=x.produitid!=null?x.produit:null ,
                                 qte=x.qte , 
                                 pourcentage=x.pourcentage , 
                                 cout=x.qte*(x.produit.pamp>0?x.produit.pamp:x.produit.ht_achat)  ,
                                 coutunitaire=(x.qte*(x.produit.pamp>0?x.produit.pamp:x.produit.ht_achat))/qqq ,
                                 phaseproductionid=x.phaseproductionid ,
                                 phaseproduction=x.phaseproductionid!=null?x.phaseproduction:null ,
                                priorite=x.priorite
                            } 
             );

            return (mysel);
        }
        catch (Exception)
        {
            // Callers receive null instead of a query when building the projection throws, so they
            // must check the result before composing on it.
            return (null);
        }
    }
    
    /// <summary>
    /// Projects rows with their navigations and resolves the display fields from the product when
    /// produitid is set, otherwise from the sample. No cost fields are computed here.
    /// </summary>
    public static IQueryable<nomenclatureessaidet> GetfichesuivedetInfo2(IQueryable<nomenclatureessaidet> query, decimal myqte = 0.0m)
    {
        try
        {
            var mysel = query.Select(x => new nomenclatureessaidet
            {
                nomenclatureessaidetid = x.nomenclatureessaidetid,
                nomenclatureessaiid = x.nomenclatureessaiid,
                nomenclatureessai = x.nomenclatureessai,
                produitid = x.produitid,
                produit = x.produit,
                qte = x.qte,
                echantillonid = x.echantillonid,
                echantillon = (x.echantillonid) != null ? x.echantillon : null,
                pourcentage = x.pourcentage,
                designation = x.produitid != null ? x.produit.produitlibelle : x.echantillon.libelle,
                nomchimique = x.produitid != null ? x.produit.nomchimique : x.echantillon.nomchimique,
                phaseproductionid = x.phaseproductionid,
                phaseproduction = x.phaseproduction,
                priorite = x.priorite
            }
            );

            return (mysel);
        }
        catch (Exception)
        {
            return (null);
        }
    }
    /// <summary>
    /// Builds the detailed cost view in two projections over the same query. The first computes
    /// actual and theoretical costs from prices and quantities. The second reuses them to derive a
    /// per-unit theoretical cost.
    /// </summary>
    public static IQueryable<nomenclatureessaidet> GetfichesuivedetInfo(IQueryable<nomenclatureessaidet> query)
    {
        try
        {
            // cout is prixu times qte rounded to 3 decimals. coutureel spreads that over the
            // parent quantity when it is positive. For example, prixu 1.2345 and qte 2 give 2.469,
            // and a parent qte of 4 gives 0.61725. couttheo uses the product's dernachat, or
            // ht_achat when dernachat is not positive, or the sample's prixht for sample rows.
            var mysel=query.Select(  x => new nomenclatureessaidet{nomenclatureessaidetid=x.nomenclatureessaidetid ,
                                 nomenclatureessaiid=x.nomenclatureessaiid ,
                                 nomenclatureessai=x.nomenclatureessai ,
                                 produitid=x.produitid ,
                                 produit=x.produitid!=null?x.produit:null ,
                                 echantillonid=x.echantillonid ,
                                 echantillon=(x.echantillonid)!=null?x.echantillon:null ,
                                 qte=x.qte , 
                                 pourcentage=x.pourcentage , 
                                 prixu=x.prixu , 
                                 cout=(System.Math.Round((x.prixu*x.qte),3))  ,
                                 coutureel=x.nomenclatureessai.qte>0?System.Math.Round((x.prixu*x.qte),3)/x.nomenclatureessai.qte:System.Math.Round((x.prixu*x.qte),3) , 
                                 phaseproductionid=x.phaseproductionid ,
                                 phaseproduction=x.phaseproduction,
                                 priorite=x.priorite ,
                                 designation=x.produitid!=null?x.produit.produitlibelle:x.echantillon.libelle ,
                                 nomchimique=x.produitid!=null?x.produit.nomchimique:x.echantillon.nomchimique ,
                                 typelibelle=x.produitid!=null?"Produit":"Echantillon" ,
                                 libellefonction=x.produitid!=null?x.produit.fonction:x.echantillon.description ,
                                 couttheo=x.produitid!=null? (x.produit.dernachat>0? x.produit.dernachat : x.produit.ht_achat) * x.qte : (x.echantillon.prixht  * x.qte)
                            } 
             );

            // The second Select lets coutunitaire refer to the already computed couttheo instead
            // of repeating its expression. coutunitaire is couttheo divided by the parent
            // quantity, or 0 when that quantity is not positive.
            var mysel2=mysel.Select(  x => new nomenclatureessaidet{nomenclatureessaidetid=x.nomenclatureessaidetid ,
                                 nomenclatureessaiid=x.nomenclatureessaiid ,
                                 nomenclatureessai=x.nomenclatureessai ,
                                 produitid=x.produitid ,
                                 produit=x.produit ,
                                 echantillonid=x.echantillonid ,
                                 echantillon=x.echantillon ,
                                 qte=x.qte , 
                                 pourcentage=x.pourcentage , 
                                 prixu=x.prixu , 
                                 cout=x.cout ,
                                 coutureel=x.coutureel , 
                                 phaseproductionid=x.phaseproductionid ,
                                 phaseproduction=x.phaseproduction,
                                 priorite=x.priorite ,
                                 designation=x.designation ,
                                 nomchimique=x.nomchimique ,
                                 typelibelle=x.typelibelle ,
                                 libellefonction=x.libellefonction ,
                                 couttheo=x.couttheo ,
                                 coutunitaire=x.nomenclatureessai.qte>0?x.couttheo/x.nomenclatureessai.qte:0
                            } 
             );
      
            return (mysel2);
        }
        catch (Exception)
        {
            return (null);
        }
    }

    /// <summary>
    /// New rows default to phase 1; the static projections overwrite this with the source row's
    /// phaseproductionid.
    /// </summary>
    public nomenclatureessaidet()
    {
        phaseproductionid = 1;
    }
    
    [Key]
    public long nomenclatureessaidetid { get; set; }

    public int nomenclatureessaiid { get; set; }

    public virtual nomenclatureessai nomenclatureessai { get; set; }

    /// <summary>
    /// The helpers treat a row with a null produitid as a sample row and read its display fields
    /// from echantillon.
    /// </summary>
    public long? produitid { get; set; }

    public virtual produit produit { get; set; }

    public long? echantillonid { get; set; }

    public virtual echantillon echantillon { get; set; }

    public decimal cout { get; set; }

    public decimal coutureel { get; set; }

    public decimal prixu { get; set; }

    public decimal pourcentage { get; set; }

    public decimal qte { get; set; }

    public string libelle { get; set; }

    public int priorite { get; set; }

    public int? phaseproductionid { get; set; }

    public virtual phaseproduction phaseproduction { get; set; }

    /// <summary>
    /// The NotMapped fields are not stored in the database. They hold values only on instances
    /// produced by the static projections and stay empty on entities loaded directly.
    /// </summary>
    [NotMapped]
    public string designation { get; set; }

    [NotMapped]
    public string nomchimique { get; set; }

    [NotMapped]
    public string typelibelle { get; set; }

    [NotMapped]
    public string libellefonction { get; set; }

    /// <summary>
    /// Getformule sets coutunitaire equal to cout, while GetfichesuivedetInfo derives it from
    /// couttheo divided by the parent quantity.
    /// </summary>
    [NotMapped]
    public decimal coutunitaire { get; set; }

    [NotMapped]
    public decimal couttheo { get; set; }
}
