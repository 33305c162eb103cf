/*
 * Defines an Entity Framework entity for a detail line that links to a product, its parent record
 * and, optionally, a delivery, ticket, quote or other source line. GetProduitInfo takes a query
 * over these lines and projects each row into a new instance. The projection copies the stored
 * columns and fills the [NotMapped] display fields: origin document, surface text, unit, per-unit
 * net price, margins and global discount. The returned query is still deferred and runs only when
 * the caller enumerates it, so all the derived values are computed inside that projection.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel;

namespace Galvalia.Model
{
    //gestion des clés etrangeres dans la requete
    public class detcfacture
    {
        /// <summary>
        /// Builds the projection with Select, so it stays composable and the computed values are
        /// produced during query translation and materialization. Any property not assigned here
        /// keeps its default on the projected object, so a new [NotMapped] field must be added both
        /// below and here to be filled.
        /// </summary>
        public static IQueryable<detcfacture> GetProduitInfo(IQueryable<detcfacture> query)
        {
            // The origin fields check detcbl first and then detcticket. A line linked to both
            // reports the delivery: docorigine gets cblnumero and docoriginetype gets "BL". A line
            // linked to neither gets "" and "Facture".
            var result = query.Select(x => new detcfacture()
            {
                detcfactureid = x.detcfactureid,
                produitid = x.produitid,
                produit = x.produit,
                cfactureid = x.cfactureid,
                cfacture = x.cfacture,
                taxefamilleid = x.taxefamilleid,
                ht = x.ht,
                qte = x.qte,
                qtetrans =x.qtetrans,
                totalht = x.totalht,
                totalhtnet=x.totalhtnet,
                ttc = x.ttc,
                remise = x.remise,
                remise2=x.remise2,
                totalttc = x.totalttc,
                totalttcnet=x.totalttcnet,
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
                detcblid = x.detcblid,
                detcbl = x.detcbl,
                siteid = x.siteid,
                site = x.site,
                date = x.date,
                description = x.description,
                largeur = x.largeur,
                longueur = x.longueur,
                surface = x.surface,
                cblnumero = x.detcbl != null ? x.detcbl.cbl.cblnumero.ToString() : "",
                docorigine = x.detcbl != null ? x.detcbl.cbl.cblnumero.ToString() : x.detcticket != null ? x.detcticket.cticket.cticketnumero.ToString() : "",
                docoriginetype = x.detcbl != null ? "BL" : x.detcticket != null ? "TK" : "Facture",
                cbldate = x.detcbl.cbl.cbldate,
                cblid = x.detcbl.cbl.cblid,
                txtsurface = (x.largeur > 0 && x.longueur > 0) ? string.Concat(x.largeur.ToString("#.###"), "X", x.longueur.ToString("#.###")):"",
                ordre = x.ordre,
                detcdevisid = x.detcdevisid,
                detcdevis = x.detcdevis,

                detccid = x.detccid,
                detcc = x.detcc,

                detcticketid = x.detcticketid,
                detcticket = x.detcticket,
                cticketid = x.detcticket.cticketid,
                cticketnumero = x.detcticket.cticket.cticketnumero.ToString(),
                poidbrut = x.poidbrut,
                poidnet = x.poidnet,
                unite = mydbinit.getunite(x.produit.uniteid),
                produit2id = x.produit2id,
                produit2 = x.produit2,
                prodid = x.prodid,
                docnumero = "Facture:"+ x.cfacture.cfacturenumero.ToString(),
                isselected = x.isselected,
                ttcnet = x.qte != 0 ? Math.Round(x.totalttcnet/x.qte,3) : 0,
                taillelibelle= x.produit2 !=null? x.produit2.taille.taillelibelle: "",
                couleurlibelle = x.produit2 != null ? x.produit2.couleur.couleurlibelle : "",
                htachat = x.htachat,
                ttcachat = x.ttcachat,
                margeht = Math.Round(x.totalhtnet - (x.htachat*x.qte),3),
                margettc = Math.Round(x.totalttcnet - (x.ttcachat * x.qte),3),
                margeuht = Math.Round((x.qte != 0 ? x.totalhtnet/x.qte : 0) - (x.htachat), 3),
                margeuttc = Math.Round((x.qte != 0 ? x.totalttcnet/x.qte : 0) - (x.ttcachat), 3),
                pmargeht = Math.Round(x.htachat>0? ((((x.qte != 0 ? x.totalhtnet/ x.qte : 0) -x.htachat)/x.htachat)*100) :100,3),
                pmargettc = Math.Round(x.ttcachat > 0 ? ((((x.qte != 0 ? x.totalttcnet / x.qte : 0) - x.ttcachat) / x.ttcachat) * 100) : 100, 3),
                uniteventeid=x.uniteventeid,
                unitevente=x.unitevente,
                lotvente=x.lotvente,
                remiseglobal = (x.totalht>0) ? (1-(x.totalhtnet/x.totalht))*100:0,
                modestock=x.modestock,
                qtereste=x.qte,
                qteretour=x.qteretour,
            });
            // The result is still an IQueryable. Filtering or paging applied by the caller
            // composes with the projection before execution.
            return result;
        }
        /// <summary>
        /// Primary key of the line. The parent is referenced through cfactureid.
        /// </summary>
        [Key]
        public long detcfactureid { get; set; }
        
        public long cfactureid { get; set; }
        public virtual cfacture cfacture { get; set; }
        public long produitid { get; set; }
        public virtual produit produit { get; set; }
        public int taxefamilleid { get; set; }
        /// <summary>
        /// The tax rates taxe1 to taxe4 and tva each pair with a v-prefixed amount. The projection
        /// copies both as stored and recalculates neither.
        /// </summary>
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
        /// The nullable detcblid and detcticketid choose the docorigine and docoriginetype values
        /// in GetProduitInfo. When both are null, the line is treated as created directly on this
        /// document.
        /// </summary>
        public Nullable<long> detcblid { get; set; }
        public virtual detcbl detcbl { get; set; }
        public Nullable<long> detcticketid { get; set; }
        public virtual detcticket detcticket { get; set; }
        /// <summary>
        /// Copied as stored by the projection; nothing in this class derives it from qte.
        /// </summary>
        public decimal qtetrans { get; set; }
        public int siteid { get; set; }
        public virtual site site { get; set; }
        public DateTime date { get; set; }
        public string description { get; set; }
        /// <summary>
        /// txtsurface is built only when both dimensions are positive. For largeur 1.5 and longueur
        /// 2, the "#.###" format gives "1.5X2". If either dimension is 0, the text is "".
        /// </summary>
        public decimal largeur { get; set; }
        public decimal longueur { get; set; }
        public decimal surface { get; set; }
        /// <summary>
        /// [NotMapped] properties have no column, so they are populated only by GetProduitInfo and
        /// stay default on lines loaded directly from the set.
        /// </summary>
        [NotMapped]
        public Nullable<long> cblid { get; set; }
       
        [NotMapped]
        public Nullable<long> cticketid { get; set; }
        [NotMapped]
        public string cblnumero { get; set; }
       
        [NotMapped]
        public string cticketnumero { get; set; }
        
        [NotMapped]
        public string txtsurface { get; set; }
        public int ordre { get; set; }
        /// <summary>
        /// qteretour is copied through the projection unchanged, while qtereste is seeded from qte.
        /// </summary>
        [DefaultValue(0)]
        public decimal qteretour { get; set; }
        public Nullable<long> detcdevisid { get; set; }
        public virtual detcdevis detcdevis { get; set; }
        public Nullable<long> detccid { get; set; }
        public virtual detcc detcc { get; set; }
        public decimal poidbrut { get; set; }
        public decimal poidnet { get; set; }
        [NotMapped]
        public string unite { get; set; }
        /// <summary>
        /// produit2 supplies taillelibelle and couleurlibelle. When it is null, both become "".
        /// </summary>
        public Nullable<long> produit2id { get; set; }
        public virtual produit2 produit2 { get; set; }
        public int prodid { get; set; }
        [NotMapped]
        public string docnumero { get; set; }
        [NotMapped]
        public Nullable<DateTime> cbldate { get; set; }
        [NotMapped]
        public virtual bool isselected { get; set; }
        /// <summary>
        /// Net unit price, computed as totalttcnet / qte rounded to 3 places. With totalttcnet 10
        /// and qte 4 it is 2.5. When qte is 0 it is 0, which avoids a division by zero.
        /// </summary>
        [NotMapped]
        public decimal ttcnet { get; set; }
        [NotMapped]
        public string taillelibelle { get; set; }
        [NotMapped]
        public string couleurlibelle { get; set; }
        /// <summary>
        /// Purchase prices per unit. They feed every margin field below.
        /// </summary>
        public decimal htachat { get; set; }
        public decimal ttcachat { get; set; }

        /// <summary>
        /// Totals margin: totalhtnet minus htachat × qte. With totalhtnet 100, htachat 20 and qte
        /// 4, the result is 100 − 80 = 20.
        /// </summary>
        [NotMapped]
        public decimal margeht { get; set; }
        [NotMapped]
        public decimal margettc { get; set; }
        /// <summary>
        /// Unit margin: net total per unit minus the purchase price. With the same numbers, 25 − 20
        /// = 5. When qte is 0, the unit price counts as 0, so the margin is −htachat.
        /// </summary>
        [NotMapped]
        public decimal margeuht { get; set; }
        [NotMapped]
        public decimal margeuttc { get; set; }

        /// <summary>
        /// Percent margin over purchase price. With a unit margin of 5 on htachat 20, the result is
        /// 25. When the purchase price is 0 or less, the value is fixed at 100 rather than dividing
        /// by zero.
        /// </summary>
        [NotMapped]
        public decimal pmargeht { get; set; }
        [NotMapped]
        public decimal pmargettc { get; set; }
        public Nullable<int> uniteventeid { get; set; }
        public virtual unitevente unitevente { get; set; }
        public string lotvente { get; set; }
        public int modestock { get; set; }
        /// <summary>
        /// Overall discount percentage, computed as (1 − totalhtnet / totalht) × 100. With totalht
        /// 200 and totalhtnet 150, it is 25. When totalht is 0 or negative, it is 0.
        /// </summary>
        [NotMapped]
        public decimal remiseglobal { get; set; }
        /// <summary>
        /// Number of the source delivery or ticket, with docoriginetype holding "BL", "TK" or
        /// "Facture" to tell which.
        /// </summary>
        [NotMapped]
        public string docorigine { get; set; }
        [NotMapped]
        public string docoriginetype { get; set; }
        /// <summary>
        /// Set to qte by the projection, so it starts as the full line quantity.
        /// </summary>
        [NotMapped]
        public decimal qtereste { get; set; }

    }
}
