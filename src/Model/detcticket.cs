/*
 * Defines a ticket detail line entity, mapped through data annotations, with navigation properties
 * to its ticket, product, optional variant, site and detcc record, plus two static projections
 * over an IQueryable of lines. Both projections rebuild each line as a new instance, copying
 * stored columns and filling NotMapped display fields. GetInfodet adds the surface text, unit,
 * subfamily label and global discount. GetProduitInfo adds the same fields plus variant labels,
 * product code and margins, and negates quantities and totals on return lines. Both hand back a
 * query that can still be composed, and nothing runs until it is enumerated.
 */
namespace Galvalia.Model;

using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using System.Windows.Input;
using DevExpress.Mvvm.POCO;
using System.Windows;
using System.Xml.Linq;
/// <summary>
/// Properties marked NotMapped are not persisted, and the two projections below fill most of them.
/// </summary>
public class detcticket
{
    /// <summary>
    /// Copies amounts exactly as stored, with no sign change for return lines, and copies neither
    /// retour nor the produit navigation itself; x.produit is only read to fill unite and
    /// soufamillelibelle.
    /// </summary>
    public static IQueryable<detcticket> GetInfodet(IQueryable<detcticket> query)
    {

        // txtsurface is built only when width and length are both positive: 1.5 and 2 give "1.5X2"
        // through the #.### format. remiseglobal is the share of totalht removed by discounts:
        // totalht 200 and totalhtnet 150 give (1 - 0.75) * 100 = 25, and a totalht of zero or less
        // yields 0 instead of dividing.
        return query.Select(x => new detcticket
        {
            detcticketid = x.detcticketid,
            produitid = x.produitid,
            taxefamilleid = x.taxefamilleid,

            cticketid = x.cticketid,
            cticket = x.cticket,

            ht = x.ht, //prix mnt ht
            qte = x.qte,//quantte
            qtetrans = x.qtetrans,//quantte

            totalht = x.totalht,
            totalhtnet = x.totalhtnet, //mnt ht

            ttc = x.ttc, //prix mnt ttc
            remise = x.remise,
            remise2 = x.remise2,
            totalttc = x.totalttc,
            totalttcnet = x.totalttcnet, //mnt ttc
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
            siteid = x.siteid,
            site = x.site,
            date = x.date,
            description = x.description,
            largeur = x.largeur,
            longueur = x.longueur,
            surface = x.surface,
            txtsurface = x.largeur > 0 && x.longueur > 0 ? x.largeur.ToString("#.###") + "X" + x.longueur.ToString("#.###") : "",
            ordre = x.ordre,
            produit2id = x.produit2id,
            produit2 = x.produit2,
            prodid = x.prodid,
            puttcnet = x.puttcnet,
            qtereduction = x.qtereduction,
            prixreduction = x.prixreduction,
            unite = mydbinit.getunite(x.produit.uniteid),
            stocknegatif = x.stocknegatif,
            soufamillelibelle = x.produit.sousfamille.sousfamillelibelle,
            qteretour = x.qteretour,
            venteid = x.venteid,
            detventeid = x.detventeid,
            lotvente = x.lotvente,
            remiseglobal = x.totalht > 0 ? (1 - (x.totalhtnet / x.totalht)) * 100 : 0,
            modestock = x.modestock,

        });
    }

    /// <summary>
    /// Builds the per-product view: when retour is set, qte, totalht, totalhtnet, totalttc,
    /// totalttcnet, vtva, margeht and margettc come out negated, so summing a mix of sales and
    /// returns nets them. Lines with a variant take their size, colour, code and row label from
    /// produit2; the others fall back to the product code, and the row label becomes the product
    /// label plus the description.
    /// </summary>
    public static IQueryable<detcticket> GetProduitInfo(IQueryable<detcticket> query)
    {
        // Margins use the stored, unsigned qte and totals: totalhtnet 120, qte 10 and htachat 10
        // give margeht 120 - 100 = 20 (or -20 on a return), margeuht 12 - 10 = 2 and pmargeht 2 /
        // 10 * 100 = 20. A qte of 0 makes the unit price 0, and an htachat of zero or less sets
        // pmargeht to 100. Every margin is rounded to 3 decimals.
        return query.Select(x => new detcticket
        {
            detcticketid = x.detcticketid,
            produitid = x.produitid,
            produit = x.produit,
            taxefamilleid = x.taxefamilleid,

            cticketid = x.cticketid,
            cticket = x.cticket,


            ht = x.ht,
            qte = x.retour ? -x.qte : x.qte,
            qtetrans = x.qtetrans,

            totalht = x.retour ? -x.totalht : x.totalht,
            totalhtnet = x.retour ? -x.totalhtnet : x.totalhtnet,
            ttc = x.ttc, //prix mnt ttc
            remise = x.remise,
            remise2 = x.remise2,
            totalttc = x.retour ? -x.totalttc : x.totalttc,
            totalttcnet = x.retour ? -x.totalttcnet : x.totalttcnet, //mnt ttc
            taxe1 = x.taxe1,
            taxe2 = x.taxe2,
            taxe3 = x.taxe3,
            taxe4 = x.taxe4,
            tva = x.tva,
            vtaxe1 = x.vtaxe1,
            vtaxe2 = x.vtaxe2,
            vtaxe3 = x.vtaxe3,
            vtaxe4 = x.vtaxe4,
            vtva = x.retour ? -x.vtva : x.vtva,
            siteid = x.siteid,
            site = x.site,
            date = x.date,
            description = x.description,
            largeur = x.largeur,
            longueur = x.longueur,
            surface = x.surface,
            txtsurface = x.largeur > 0 && x.longueur > 0 ? x.largeur.ToString("#.###") + "X" + x.longueur.ToString("#.###") : "",
            ordre = x.ordre,
            retour = x.retour,
            produit2id = x.produit2id,
            produit2 = x.produit2,
            prodid = x.prodid,
            taillelibelle = x.produit2 != null ? x.produit2.taille.taillelibelle : "",
            couleurlibelle = x.produit2 != null ? x.produit2.couleur.couleurlibelle : "",
            rowdetailtc = x.produit2 != null ? x.produit.produitlibelle + "  " + x.produit2.taille.taillelibelle + " " + x.produit2.couleur.couleurlibelle : string.Concat(x.produit.produitlibelle, " ", x.description),
            produitcode = x.produit2 != null ? x.produit2.produit2code : x.produit.produitcode,
            puttcnet = x.puttcnet,
            qtereduction = x.qtereduction,
            prixreduction = x.prixreduction,
            unite = mydbinit.getunite(x.produit.uniteid),
            htachat = x.htachat,
            ttcachat = x.ttcachat,
            margeht = Math.Round(x.retour ? -(x.totalhtnet - (x.htachat * x.qte)) : x.totalhtnet - (x.htachat * x.qte), 3),
            margettc = Math.Round(x.retour ? -(x.totalttcnet - x.ttcachat * x.qte) : x.totalttcnet - x.ttcachat * x.qte, 3),
            margeuht = Math.Round((x.qte != 0 ? x.totalhtnet / x.qte : 0) - x.htachat, 3),
            margeuttc = Math.Round((x.qte != 0 ? x.totalttcnet / x.qte : 0) - x.ttcachat, 3),
            pmargeht = Math.Round(x.htachat > 0 ? (((x.qte != 0 ? x.totalhtnet / x.qte : 0) - x.htachat) / x.htachat) * 100 : 100, 3),
            pmargettc = Math.Round(x.ttcachat > 0 ? (((x.qte != 0 ? x.totalttcnet / x.qte : 0) - x.ttcachat) / x.ttcachat) * 100 : 100, 3),
            stocknegatif = x.stocknegatif,
            soufamillelibelle = x.produit.sousfamille.sousfamillelibelle,
            qteretour = x.qteretour,
            venteid = x.venteid,
            detventeid = x.detventeid,
            lotvente = x.lotvente,
            remiseglobal = x.totalht > 0 ? (1 - (x.totalhtnet / x.totalht)) * 100 : 0,
            modestock = x.modestock,
        });

    }

    /// <summary>
    /// Primary key of the line.
    /// </summary>
    [Key]
    public long detcticketid { get; set; }
    /// <summary>
    /// Foreign key to the owning ticket, loaded through the cticket navigation below.
    /// </summary>
    public long cticketid { get; set; }
    public virtual cticket cticket { get; set; }
    public long produitid { get; set; }
    public virtual produit produit { get; set; }
    /// <summary>
    /// Copied by both projections without any lookup.
    /// </summary>
    public int taxefamilleid { get; set; }

    [DataType(DataType.Currency)]
    public decimal ht { get; set; }

    [DataType(DataType.Currency)]
    public decimal ttc { get; set; }

    [DataType(DataType.Currency)]
    public decimal qte { get; set; }

    [DataType(DataType.Currency)]
    public decimal totalht { get; set; }

    [DataType(DataType.Currency)]
    public decimal remise { get; set; }

    [DataType(DataType.Currency)]
    public decimal remise2 { get; set; }


    /// <summary>
    /// Line total after discounts; remiseglobal and every margin are derived from it and totalht.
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

    [DataType(DataType.Currency)]
    public decimal totalttcnet { get; set; }

    /// <summary>
    /// Copied unchanged by both projections and never negated for returns.
    /// </summary>
    public decimal qtetrans { get; set; }



    public int siteid { get; set; }
    public virtual site site { get; set; }

    public DateTime date { get; set; }
    public string description { get; set; }
    public decimal largeur { get; set; }
    public decimal longueur { get; set; }
    public decimal surface { get; set; }
    [NotMapped]
    public string txtsurface { get; set; }
    public int ordre { get; set; }

    /// <summary>
    /// Drives the sign flip in GetProduitInfo; GetInfodet ignores it.
    /// </summary>
    [DefaultValue(false)]
    public bool retour { get; set; } //retour d un article


    [NotMapped]
    public decimal qtestk { get; set; }


    /// <summary>
    /// Nullable: a line without a variant leaves produit2 null, which GetProduitInfo checks before
    /// reading size or colour.
    /// </summary>
    public long? produit2id { get; set; }
    public virtual produit2 produit2 { get; set; }
    public int prodid { get; set; } //prod servis supperette
    /// <summary>
    /// Neither projection assigns IsModel1 or IsModel2.
    /// </summary>
    [NotMapped]
    public System.Windows.Visibility IsModel1 { get; set; }

    [NotMapped]
    public System.Windows.Visibility IsModel2 { get; set; }


    [NotMapped]
    public string taillelibelle { get; set; }

    [NotMapped]
    public string couleurlibelle { get; set; }
    [NotMapped]
    public string rowdetailtc { get; set; }
    [NotMapped]
    public string produitcode { get; set; }

    /// <summary>
    /// Neither projection copies this value.
    /// </summary>
    [DefaultValue(0)]
    public decimal totalfidelite { get; set; }

    /// <summary>
    /// Copied as stored in both projections, with no sign change.
    /// </summary>
    [DataType(DataType.Currency)]
    public decimal puttcnet { get; set; }


    [DefaultValue(0)]
    public decimal qtereduction { get; set; }
    [DefaultValue(0)]
    public decimal prixreduction { get; set; }

    [NotMapped]
    public string unite { get; set; }

    /// <summary>
    /// Purchase prices used as the cost basis in GetProduitInfo; a value of zero or less switches
    /// the percentage margins to 100.
    /// </summary>
    public decimal htachat { get; set; }

    public decimal ttcachat { get; set; }

    /// <summary>
    /// Derived margins, filled only by GetProduitInfo.
    /// </summary>
    [NotMapped]
    public decimal margeht { get; set; }
    [NotMapped]
    public decimal margettc { get; set; }
    [NotMapped]
    public decimal margeuht { get; set; }
    [NotMapped]
    public decimal margeuttc { get; set; }
    [NotMapped]
    public decimal pmargeht { get; set; }
    [NotMapped]
    public decimal pmargettc { get; set; }

    public bool stocknegatif { get; set; }

    public string lotvente { get; set; }

    [NotMapped]
    public string soufamillelibelle { get; set; }


    /// <summary>
    /// qteretour, venteid, detventeid and lotvente are copied verbatim by both projections.
    /// </summary>
    public decimal qteretour { get; set; }
    public long venteid { get; set; }
    public long detventeid { get; set; }

    public int modestock { get; set; }

    /// <summary>
    /// Percentage of totalht removed by discounts, computed in both projections.
    /// </summary>
    [NotMapped]
    public decimal remiseglobal { get; set; }

    /// <summary>
    /// Copied by neither projection.
    /// </summary>
    public string barcodebalance { get; set; }

    /// <summary>
    /// Optional link to a detcc record; null when the line has none.
    /// </summary>
    public long? detccid { get; set; }
    public virtual detcc detcc { get; set; }


}
