/*
 * Holds one line of a cavoir with its quantity, prices, discounts, four taxes plus VAT, and
 * purchase costs. GetProduitInfo turns a query over these lines into a query of new instances that
 * carry the stored columns and navigation references, and also fill the NotMapped fields. Those
 * fields hold the net unit price, the margins, the size and colour labels, the invoice number and
 * the overall discount. The NotMapped fields stay at their defaults on instances that are not
 * built through this projection.
 */
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model;

public class detcavoir
{
    #region Projection


    /// <summary>
    /// Takes a query and returns a new composed query with the projection added, so callers can
    /// keep filtering or paging it. Every division in it is guarded: a zero qte gives a zero unit
    /// value, and a non-positive purchase cost gives a percentage margin of 100.
    /// </summary>
    public static IQueryable<detcavoir> GetProduitInfo(IQueryable<detcavoir> query)
    {
        // Example: totalhtnet 90, qte 3 and htachat 20 give margeht 90 - 60 = 30, margeuht 30 - 20
        // = 10 and pmargeht 10 / 20 * 100 = 50. totalht 100 with totalhtnet 85 gives remiseglobal
        // 15. Without produit2, taillelibelle and couleurlibelle are empty strings.
        return query.Select(x => new detcavoir
        {
            detcavoirid = x.detcavoirid,
            produitid = x.produitid,
            produit = x.produit,
            taxefamilleid = x.taxefamilleid,
            cavoirid = x.cavoirid,
            cavoir = x.cavoir,
            ht = x.ht,
            qte = x.qte,
            qtetrans = x.qtetrans,
            totalht = x.totalht,
            totalhtnet = x.totalhtnet,
            ttc = x.ttc,
            remise = x.remise,
            remise2 = x.remise2,
            totalttc = x.totalttc,
            totalttcnet = x.totalttcnet,
            taxe1 = x.taxe1,
            taxe2 = x.taxe2,
            taxe3 = x.taxe3,
            taxe4 = x.taxe4,
            tva = x.tva,
            vtaxe1 = x.vtaxe1,
            vtaxe2 = x.vtaxe2,
            vtaxe3 = x.vtaxe3,
            vtaxe4 = x.vtaxe4,
            vtva = x.vtva,
            detcfactureid = x.detcfactureid,
            detcfacture = x.detcfacture,
            detcbrid = x.detcbrid,
            detcbr = x.detcbr,
            siteid = x.siteid,
            site = x.site,
            date = x.date,
            description = x.description,
            cfacturenumero = x.detcfacture.cfacture.cfacturenumero.ToString(),
            ordre = x.ordre,
            produit2id = x.produit2id,
            produit2 = x.produit2,
            prodid = x.prodid,
            ttcnet = x.qte != 0 ? x.totalttcnet / x.qte : 0,
            taillelibelle = x.produit2 != null ? x.produit2.taille.taillelibelle : "",
            couleurlibelle = x.produit2 != null ? x.produit2.couleur.couleurlibelle : "",
            htachat = x.htachat,
            ttcachat = x.ttcachat,
            margeht = System.Math.Round(x.totalhtnet - (x.htachat * x.qte), 3),
            margettc = System.Math.Round(x.totalttcnet - (x.ttcachat * x.qte), 3),
            margeuht = System.Math.Round((x.qte != 0 ? x.totalhtnet / x.qte : 0) - (x.htachat), 3),
            margeuttc = System.Math.Round((x.qte != 0 ? x.totalttcnet / x.qte : 0) - (x.ttcachat), 3),
            pmargeht = System.Math.Round(x.htachat > 0 ? ((x.qte != 0 ? x.totalhtnet / x.qte : 0) - x.htachat) / x.htachat * 100 : 100, 3),
            pmargettc = System.Math.Round(x.ttcachat > 0 ? ((x.qte != 0 ? x.totalttcnet / x.qte : 0) - x.ttcachat) / x.ttcachat * 100 : 100, 3),
            lotvente = x.lotvente,
            remiseglobal = x.totalht > 0 ? (1 - (x.totalhtnet / x.totalht)) * 100 : 0,
            modestock = x.modestock

        });
    }


    #endregion

    /// <summary>
    /// Primary key of the line.
    /// </summary>
    [Key]
    public long detcavoirid { get; set; }

    public long cavoirid { get; set; }

    public virtual cavoir cavoir { get; set; }

    public long produitid { get; set; }

    public virtual produit produit { get; set; }

    public int taxefamilleid { get; set; }

    [DataType(DataType.Currency)]
    public decimal ht { get; set; }

    [DataType(DataType.Currency)]
    public decimal ttc { get; set; }

    /// <summary>
    /// Quantity is decimal, so fractional amounts are allowed; it is the divisor for every per-unit
    /// value in the projection.
    /// </summary>
    [DataType(DataType.Currency)]
    public decimal qte { get; set; }

    [DataType(DataType.Currency)]
    public decimal totalht { get; set; }

    [DataType(DataType.Currency)]
    public decimal remise { get; set; }

    [DataType(DataType.Currency)]
    public decimal remise2 { get; set; }

    /// <summary>
    /// Net total after discounts; it is the base of the HT margins and of remiseglobal.
    /// </summary>
    [DataType(DataType.Currency)]
    public decimal totalhtnet { get; set; }

    [DataType(DataType.Currency)]
    public decimal taxe1 { get; set; }

    [DataType(DataType.Currency)]
    public decimal vtaxe1 { get; set; }

    [DataType(DataType.Currency)]
    public decimal taxe2 { get; set; }

    [DataType(DataType.Currency)]
    public decimal vtaxe2 { get; set; }

    [DataType(DataType.Currency)]
    public decimal taxe3 { get; set; }

    [DataType(DataType.Currency)]
    public decimal vtaxe3 { get; set; }

    [DataType(DataType.Currency)]
    public decimal taxe4 { get; set; }

    [DataType(DataType.Currency)]
    public decimal vtaxe4 { get; set; }

    [DataType(DataType.Currency)]
    public decimal tva { get; set; }

    [DataType(DataType.Currency)]
    public decimal vtva { get; set; }

    [DataType(DataType.Currency)]
    public decimal totalttc { get; set; }

    /// <summary>
    /// Net TTC total; dividing it by qte gives ttcnet.
    /// </summary>
    [DataType(DataType.Currency)]
    public decimal totalttcnet { get; set; }

    /// <summary>
    /// Optional link to a detcbr line; null when the line has none.
    /// </summary>
    public long? detcbrid { get; set; }

    public virtual detcbr detcbr { get; set; }

    /// <summary>
    /// Optional link to a detcfacture line; the projection reads the invoice number through it.
    /// </summary>
    public long? detcfactureid { get; set; }

    public virtual detcfacture detcfacture { get; set; }

    public decimal qtetrans { get; set; }

    public int siteid { get; set; }

    public virtual site site { get; set; }

    public DateTime date { get; set; }

    public string description { get; set; }

    /// <summary>
    /// Set only by the projection, from the cfacturenumero of the linked detcfacture's cfacture,
    /// converted to text.
    /// </summary>
    [NotMapped]
    public string cfacturenumero { get; set; }

    public int ordre { get; set; }

    public long? produit2id { get; set; }

    public virtual produit2 produit2 { get; set; }

    public int prodid { get; set; }

    /// <summary>
    /// Net TTC per unit, or 0 when qte is 0.
    /// </summary>
    [NotMapped]
    public decimal ttcnet { get; set; }

    [NotMapped]
    public string taillelibelle { get; set; }

    [NotMapped]
    public string couleurlibelle { get; set; }

    /// <summary>
    /// Purchase cost per unit; the projection multiplies it by qte to compare it with the net
    /// totals.
    /// </summary>
    public decimal htachat { get; set; }

    public decimal ttcachat { get; set; }

    /// <summary>
    /// Total margin, rounded to three decimals in the projection.
    /// </summary>
    [NotMapped]
    public decimal margeht { get; set; }

    [NotMapped]
    public decimal margettc { get; set; }

    /// <summary>
    /// Per unit margins divide by qte; a zero quantity takes a zero unit price, so the margin is
    /// minus the cost.
    /// </summary>
    [NotMapped]
    public decimal margeuht { get; set; }

    [NotMapped]
    public decimal margeuttc { get; set; }

    /// <summary>
    /// Unit margin as a percentage of htachat, or 100 when htachat is not positive.
    /// </summary>
    [NotMapped]
    public decimal pmargeht { get; set; }

    [NotMapped]
    public decimal pmargettc { get; set; }

    public string lotvente { get; set; }

    public int modestock { get; set; }

    /// <summary>
    /// Share of totalht removed to reach totalhtnet, in percent; 0 when totalht is not positive.
    /// </summary>
    [NotMapped]
    public decimal remiseglobal { get; set; }

}
