/*
 * Entity Framework entity for one line of a document table, plus a query helper that rebuilds each
 * row with computed display and margin values. GetProduitInfo takes an existing IQueryable of
 * lines and returns a composed projection; nothing runs until the caller enumerates it. The stored
 * price, quantity and tax columns feed the unmapped fields filled in that projection.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Media.Media3D;

namespace Galvalia.Model;

[Table("detcbls")]
public class detcbl
{
    /// <summary>
    /// Copies every mapped column and navigation, then adds the derived values. Callers should
    /// apply filters before or after this call on the same query, since the result is still an
    /// IQueryable.
    /// </summary>
    public static IQueryable<detcbl> GetProduitInfo(IQueryable<detcbl> query)
    {
        // Unit values divide by qte only when it is non-zero; otherwise they fall back to 0, so an
        // empty quantity yields zero rather than an exception.
        var qr = from x in query
                 select new detcbl()
                 {
                     detcblid = x.detcblid,
                     produitid = x.produitid,
                     produit = x.produit,
                     taxefamilleid = x.taxefamilleid,
                     cblid = x.cblid,
                     cbl = x.cbl,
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
                     detccid = x.detccid,
                     detcc = x.detcc,
                     detcdevisid = x.detcdevisid,
                     detcdevis = x.detcdevis,
                     ccommandenumero = x.detcc != null ? x.detcc.ccommande.ccommandenumero.ToString() : "",
                     cdevisnumero = x.detcdevis != null ? x.detcdevis.cdevis.cdevisnumero.ToString() : "",
                     description = x.description,
                     largeur = x.largeur,
                     longueur = x.longueur,
                     surface = x.surface,
                     qteretour = x.qteretour,
                     txtsurface = (x.largeur > 0 && x.longueur > 0) ? string.Concat(x.largeur.ToString("#.###"), "X", x.longueur.ToString("#.###")) : "",
                     siteid = x.siteid,
                     site = x.site,
                     date = x.date,
                     ordre = x.ordre,
                     produit2id = x.produit2id,
                     produit2 = x.produit2,
                     prodid = x.prodid,
                     docnumero = "BL:" + x.cbl.cblnumero.ToString(),
                     doctype = "BL",
                     
                     ttcnet = Math.Round((x.qte != 0 ? x.totalttcnet / x.qte : 0),3),
                     taillelibelle = x.produit2 != null ? x.produit2.taille.taillelibelle : "",
                     couleurlibelle = x.produit2 != null ? x.produit2.couleur.couleurlibelle : "",
                     unite = mydbinit.getunite(x.produit.uniteid),
                     htachat=x.htachat,
                     ttcachat=x.ttcachat,
                     margeht=x.totalhtnet-(x.htachat*x.qte),
                     margettc=x.totalttcnet - (x.ttcachat * x.qte),
                     margeuht = Math.Round((x.qte != 0 ? x.totalhtnet / x.qte : 0) - x.htachat,6),
                     margeuttc = Math.Round((x.qte != 0 ? x.totalttcnet / x.qte : 0) - x.ttcachat, 6),
                     pmargeht= Math.Round(x.htachat>0 ? (((x.qte != 0 ? x.totalhtnet / x.qte : 0)-x.htachat)/x.htachat)*100 : 100, 6),
                     pmargettc= Math.Round(x.ttcachat>0 ? (((x.qte != 0 ? x.totalttcnet / x.qte : 0)-x.ttcachat)/x.ttcachat)*100 : 100, 6),
                     uniteventeid=x.uniteventeid,
                     unitevente=x.unitevente,
                     lotvente = x.lotvente,
                     qtereste = x.qte - x.qtetrans,
                     remiseglobal = x.totalht > 0 ? (1 - (x.totalhtnet / x.totalht))*100: 0,
                     modestock = x.modestock,
                     detinterventionid = x.detinterventionid,
                     detintervention = x.detintervention,
                 };

        // Returns the unexecuted query; each enumeration re-runs it against the source.
        return qr;

    }

    /// <summary>
    /// Primary key of the line.
    /// </summary>
    [Key]
    public long detcblid { get; set; }
    /// <summary>
    /// Owning document; GetProduitInfo reads cbl.cblnumero from it to build docnumero as "BL:" plus
    /// the number.
    /// </summary>
    public long cblid { get; set; }
    public virtual cbl cbl { get; set; }
    public long produitid { get; set; }
    public virtual produit produit { get; set; }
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
    /// Optional link to a detcc line; when null, ccommandenumero becomes an empty string in the
    /// projection.
    /// </summary>
    public long? detccid { get; set; }
    public virtual detcc detcc { get; set; }
    /// <summary>
    /// Optional link to a detcdevis line; when null, cdevisnumero becomes an empty string.
    /// </summary>
    public long? detcdevisid { get; set; }
    public virtual detcdevis detcdevis { get; set; }
    /// <summary>
    /// Subtracted from qte to give qtereste; for example qte 10 with qtetrans 4 gives 6.
    /// </summary>
    public decimal qtetrans { get; set; }
    public int siteid { get; set; }
    public virtual site site { get; set; }
    public DateTime date { get; set; }
    public string description { get; set; }
    /// <summary>
    /// largeur and longueur are both required to be above 0 for txtsurface to be built, e.g. 1.5
    /// and 2 give "1.5X2" with the "#.###" format; otherwise it is empty.
    /// </summary>
    public decimal largeur { get; set; }
    public decimal longueur { get; set; }
    public decimal surface { get; set; }
    public decimal qteretour { get; set; }
    /// <summary>
    /// The NotMapped members have no column. GetProduitInfo fills most of them, though client and
    /// dtcts are not set there.
    /// </summary>
    [NotMapped]
    public string client { get; set; }
    [NotMapped]
    public string txtsurface { get; set; }
    [NotMapped]
    public string ccommandenumero { get; set; }
    [NotMapped]
    public string cdevisnumero { get; set; }
    [NotMapped]
    public string docnumero { get; set; }
    [NotMapped]
    public string doctype { get; set; }
    public int ordre { get; set; }
    /// <summary>
    /// Optional; when null, taillelibelle and couleurlibelle are set to empty strings instead of
    /// being read through produit2.
    /// </summary>
    public long? produit2id { get; set; }
    public virtual produit2 produit2 { get; set; }
    public int prodid { get; set; }
    /// <summary>
    /// Unit net price including tax: totalttcnet / qte rounded to 3 places, e.g. 30 over 4 gives
    /// 7.5.
    /// </summary>
    [NotMapped]
    public decimal ttcnet { get; set; }
    [NotMapped]
    public string taillelibelle { get; set; }
    [NotMapped]
    public string couleurlibelle { get; set; }
    /// <summary>
    /// Resolved by passing produit.uniteid to mydbinit.getunite.
    /// </summary>
    [NotMapped]
    public string unite { get; set; }
    [NotMapped]
    public ObservableCollection<detcbl> dtcts { get; set; }
    /// <summary>
    /// Unit purchase price used by every margin field. When it is 0, pmargeht is forced to 100
    /// instead of dividing by zero.
    /// </summary>
    [DefaultValue(0)]
    public decimal htachat { get; set; }
    [DefaultValue(0)]
    public decimal ttcachat { get; set; }
    /// <summary>
    /// Total margin: totalhtnet minus htachat × qte, e.g. 100 − 20 × 4 = 20.
    /// </summary>
    [NotMapped]
    public decimal margeht { get; set; }
    [NotMapped]
    public decimal margettc { get; set; }
    /// <summary>
    /// Per-unit margin: (totalhtnet / qte) − htachat, rounded to 6 places, e.g. 100 / 4 − 20 = 5.
    /// </summary>
    [NotMapped]
    public decimal margeuht { get; set; }
    [NotMapped]
    public decimal margeuttc { get; set; }
    /// <summary>
    /// Percentage margin on purchase price: ((totalhtnet / qte − htachat) / htachat) × 100, e.g.
    /// (25 − 20) / 20 × 100 = 25.
    /// </summary>
    [NotMapped]
    public decimal pmargeht { get; set; }
    /// <summary>
    /// Same as pmargeht using the ttc values and ttcachat; it is also 100 when ttcachat is not
    /// above 0.
    /// </summary>
    [NotMapped]
    public decimal pmargettc { get; set; }
    public int? uniteventeid { get; set; }
    public virtual unitevente unitevente { get; set; }
    public string lotvente { get; set; }
    public long? detinterventionid { get; set; }
    public virtual detintervention detintervention { get; set; }
    public int modestock { get; set; }
    [NotMapped]
    public decimal qtereste { get; set; }
    /// <summary>
    /// Overall discount percentage: (1 − totalhtnet / totalht) × 100, e.g. 120 gross and 90 net
    /// give 25. It is 0 when totalht is not above 0.
    /// </summary>
    [NotMapped]
    public decimal remiseglobal { get; set; }
}
