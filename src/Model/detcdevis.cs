/*
 * Describes one line of a document identified by cdevisid, stored through data-annotation mapping,
 * plus unmapped fields that only a projection fills in. GetProduitInfo takes a query over these
 * rows and returns a new query. That query copies the stored columns and derives unit prices,
 * remaining quantity, size and colour labels, a unit label and margin figures. Callers should read
 * the NotMapped values only from rows produced by that projection; rows loaded directly leave them
 * at their defaults.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Linq.Expressions;

namespace Galvalia.Model
{
    public class detcdevis
    {
        /// <summary>
        /// Primary key of the line.
        /// </summary>
        [Key]
        public long detcdevisid { get; set; }
        /// <summary>
        /// Foreign key to the parent cdevis; it pairs with the navigation property below, which
        /// GetProduitInfo copies as is.
        /// </summary>
        public long cdevisid { get; set; }
        public virtual cdevis cdevis { get; set; }
        public long produitid { get; set; }
        public virtual produit produit { get; set; }
        public int taxefamilleid { get; set; }
        /// <summary>
        /// The Currency DataType is only a display and validation hint and does not change storage;
        /// qte carries it as well although it is a quantity.
        /// </summary>
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)] public decimal ht { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)] public decimal ttc { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)] public decimal qte { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)] public decimal totalht { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)] public decimal remise { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)] public decimal remise2 { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)] public decimal totalhtnet { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)] public decimal taxe1 { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)] public decimal vtaxe1 { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)] public decimal taxe2 { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)] public decimal vtaxe2 { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)] public decimal taxe3 { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)] public decimal vtaxe3 { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)] public decimal taxe4 { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)] public decimal vtaxe4 { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)] public decimal tva { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)] public decimal vtva { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)] public decimal totalttc { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)] public decimal totalttcnet { get; set; }
        /// <summary>
        /// Subtracted from qte to give qtereste in GetProduitInfo.
        /// </summary>
        public decimal qtetrans { get; set; }
        public string description { get; set; }
        public string descriptiontechnique { get; set; }
        public decimal poidbrut { get; set; }
        public decimal poidnet { get; set; }
        /// <summary>
        /// Not stored; GetProduitInfo sets it from mydbinit.getunite called with the product's
        /// uniteid.
        /// </summary>
        [NotMapped] public string unite { get; set; }
        public DateTime date { get; set; }
        [NotMapped] public client client { get; set; }
        public int ordre { get; set; }
        /// <summary>
        /// Nullable; when it is null, GetProduitInfo leaves taillelibelle and couleurlibelle as
        /// empty strings instead of reading through produit2.
        /// </summary>
        public long? produit2id { get; set; }
        public virtual produit2 produit2 { get; set; }
        public int prodid { get; set; }
        /// <summary>
        /// Unit net TTC, computed as totalttcnet / qte, or 0 when qte is 0 to avoid dividing by
        /// zero.
        /// </summary>
        [NotMapped] public decimal ttcnet { get; set; }
        [NotMapped] public decimal qtereste { get; set; }
        [NotMapped] public string taillelibelle { get; set; }
        [NotMapped] public string couleurlibelle { get; set; }
        /// <summary>
        /// Unit purchase prices that the margin fields below are measured against.
        /// </summary>
        public decimal htachat { get; set; }
        public decimal ttcachat { get; set; }
        /// <summary>
        /// Margins rounded to 3 decimals. For example, with qte 4, totalhtnet 100 and htachat 20:
        /// margeht is 100 − 80 = 20, margeuht is 25 − 20 = 5, and pmargeht is 5 / 20 × 100 = 25.
        /// When htachat is 0 or less, pmargeht is fixed at 100. When qte is 0, the unit price is
        /// taken as 0, so margeuht becomes −htachat.
        /// </summary>
        [NotMapped] public decimal margeht { get; set; }
        [NotMapped] public decimal margettc { get; set; }
        [NotMapped] public decimal margeuht { get; set; }
        [NotMapped] public decimal margeuttc { get; set; }
        [NotMapped] public decimal pmargeht { get; set; }
        [NotMapped] public decimal pmargettc { get; set; }
        /// <summary>
        /// Not computed here; the projection copies it from the source row.
        /// </summary>
        [NotMapped] public decimal dernierhtnet { get; set; }
        public int? uniteventeid { get; set; }
        public virtual unitevente unitevente { get; set; }
        [NotMapped] public string libellecomposition { get; set; }
        /// <summary>
        /// Optional link to a detchiffrage row, carried through the projection unchanged.
        /// </summary>
        public long? detchiffrageid { get; set; }
        public virtual detchiffrage detchiffrage { get; set; }

        /// <summary>
        /// Returns the query unexecuted. Each result is a new detcdevis that takes the stored
        /// columns and navigation properties from the source row and fills the NotMapped fields
        /// with derived values.
        /// </summary>
        public static IQueryable<detcdevis> GetProduitInfo(IQueryable<detcdevis> query)
        {
            // Select only composes the expression, so this catch sees only errors raised while the
            // query is being built. Errors raised when the caller enumerates the result happen
            // outside this method.
            try
            {
                // Every ratio is guarded by a qte != 0 check, so a line with quantity 0 produces
                // zero unit values instead of a division error. qtereste is qte − qtetrans; for
                // example, 10 − 4 gives 6.
                return query.Select(x => new detcdevis
                {
                    detcdevisid = x.detcdevisid,
                    produitid = x.produitid,
                    produit = x.produit,
                    cdevisid = x.cdevisid,
                    cdevis = x.cdevis,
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
                    description = x.description,
                    descriptiontechnique = x.descriptiontechnique,
                    poidbrut = x.poidbrut,
                    poidnet = x.poidnet,
                    date = x.date,
                    ordre = x.ordre,
                    taxefamilleid = x.taxefamilleid,
                    produit2id = x.produit2id,
                    produit2 = x.produit2,
                    prodid = x.prodid,
                    ttcnet = x.qte != 0 ? x.totalttcnet / x.qte : 0,
                    qtereste = x.qte - x.qtetrans,
                    taillelibelle = x.produit2 != null ? x.produit2.taille.taillelibelle : "",
                    couleurlibelle = x.produit2 != null ? x.produit2.couleur.couleurlibelle : "",
                    unite = mydbinit.getunite(x.produit.uniteid),
                    htachat = x.htachat,
                    ttcachat = x.ttcachat,
                    margeht = Math.Round((x.totalhtnet - (x.htachat * x.qte)), 3),
                    margettc = Math.Round((x.totalttcnet - (x.ttcachat * x.qte)), 3),
                    margeuht = Math.Round((((x.qte != 0 ? x.totalhtnet / x.qte : 0)) - x.htachat), 3),
                    margeuttc = Math.Round((((x.qte != 0 ? x.totalttcnet / x.qte : 0)) - x.ttcachat), 3),
                    pmargeht = Math.Round((x.htachat > 0 ? (((((x.qte != 0 ? x.totalhtnet / x.qte : 0)) - x.htachat) / x.htachat) * 100) : 100), 3),
                    pmargettc = Math.Round((x.ttcachat > 0 ? (((((x.qte != 0 ? x.totalttcnet / x.qte : 0)) - x.ttcachat) / x.ttcachat) * 100) : 100), 3),
                    dernierhtnet = x.dernierhtnet,
                    uniteventeid = x.uniteventeid,
                    unitevente = x.unitevente,
                    detchiffrageid = x.detchiffrageid,
                    detchiffrage = x.detchiffrage
                });
            }
            catch (Exception)
            {
                // On failure, callers receive null instead of a query and must check for it before
                // enumerating.
                return null;
            }
        }
    }
}
