using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Collections.ObjectModel;
using System.Linq.Expressions;

namespace Galvalia.Model
{
    /// <summary>
    /// Entity for a stored detfbl row, with foreign-key ids paired with virtual navigation
    /// properties; members marked [NotMapped] have no stored column and get their values only from
    /// GetProduitInfo or from callers.
    /// </summary>
    public class detfbl
    {
        /// <summary>
        /// Composes a Select onto the given query, so nothing runs until the result is enumerated;
        /// each row becomes a new detfbl holding copied stored values and navigation references
        /// plus derived display fields, while members left out of the initializer (qtesortie,
        /// modestock, fournisseur, dtcts) keep their defaults of zero or null.
        /// </summary>
        public static IQueryable<detfbl> GetProduitInfo(IQueryable<detfbl> query)
        {
            // ttcnet and remiseglobal are recomputed here, replacing the stored values: ttcnet is
            // totalttcnet divided by qte and rounded to 3 decimals, so 100 over qte 3 gives
            // 33.333, and qte 0 gives 0 instead of dividing by zero; remiseglobal is (1 -
            // totalhtnet/totalht) * 100, so totalht 200 with totalhtnet 170 gives 15, and a
            // totalht of zero or below gives 0; qtereste is qte - qtetrans, so 10 - 4 gives 6; the
            // size and colour labels are an empty string when produit2 is null.
            return query.Select(x => new detfbl()
            {
                detfblid = x.detfblid,
                produitid = x.produitid,
                taxefamilleid = x.taxefamilleid,
                produit = x.produit,
                fblid = x.fblid,
                fbl = x.fbl,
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
                detfcid = x.detfcid,
                detfc = x.detfc,
                siteid = x.siteid,
                site = x.site,
                date = x.date,
                dlc = x.dlc,
                dateproduction = x.dateproduction,
                qtestock = x.qtestock,
                lot = x.lot,
                description = x.description,
                qteretour = x.qteretour,
                ordre = x.ordre,
                produit2id = x.produit2id,
                produit2 = x.produit2,
                prodid = x.prodid,
                taillelibelle = x.produit2 != null ? x.produit2.taille.taillelibelle : "",
                couleurlibelle = x.produit2 != null ? x.produit2.couleur.couleurlibelle : "",
                ttcnet = x.qte != 0 ? Math.Round(x.totalttcnet / x.qte, 3) : 0,
                remise3 = x.remise3,
                remiseglobal = x.totalht > 0 ? ((1 - (x.totalhtnet / x.totalht)) * 100) : 0,
                qtereste = x.qte - x.qtetrans,
                fabriquantid = x.fabriquantid,
                fabriquant = x.fabriquant,
                emplacementid = x.emplacementid,
                emplacement = x.emplacement,
                typematiereid = x.typematiereid,
                typematiere = x.typematiere,
                poids = x.poids,
                grammagegr = x.grammagegr,
                largeurmm = x.largeurmm,
                longueurm = x.longueurm,
                modereceptionid = x.modereceptionid,
            });
        }
        /// <summary>
        /// Primary key of the row.
        /// </summary>
        [Key]
        public long detfblid { get; set; }
        /// <summary>
        /// Foreign key of the fbl this row belongs to, paired with the fbl navigation below.
        /// </summary>
        public long fblid { get; set; }
        public virtual fbl fbl { get; set; }
        public long produitid { get; set; }
        public virtual produit produit { get; set; }
        public int taxefamilleid { get; set; }
        /// <summary>
        /// DataType.Currency is only a formatting hint for display and validation; the value is
        /// still stored and computed as a plain decimal.
        /// </summary>
        [DataType(DataType.Currency)]
        public decimal ht { get; set; }
        [DataType(DataType.Currency)]
        public decimal ttc { get; set; }
        [DataType(DataType.Currency)]
        public decimal qte { get; set; }
        /// <summary>
        /// Read by GetProduitInfo as the divisor for remiseglobal, which is only computed when this
        /// is above zero.
        /// </summary>
        [DataType(DataType.Currency)]
        public decimal totalht { get; set; }
        [DataType(DataType.Currency)]
        public decimal remise { get; set; }
        [DataType(DataType.Currency)]
        public decimal remise2 { get; set; }
        /// <summary>
        /// Net amount compared against totalht to derive remiseglobal.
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
        /// Divided by qte in GetProduitInfo to produce ttcnet.
        /// </summary>
        [DataType(DataType.Currency)]
        public decimal totalttcnet { get; set; }
        /// <summary>
        /// Nullable, so a row can exist without a detfc link.
        /// </summary>
        public long? detfcid { get; set; }
        public virtual detfc detfc { get; set; }
        /// <summary>
        /// Subtracted from qte to give qtereste in the projection.
        /// </summary>
        public decimal qtetrans { get; set; }
        public decimal qtesortie { get; set; }
        public int siteid { get; set; }
        public virtual site site { get; set; }
        public DateTime date { get; set; }
        public DateTime? dateproduction { get; set; }
        public decimal qtestock { get; set; }
        public string description { get; set; }
        public DateTime? dlc { get; set; }
        public string lot { get; set; }
        public decimal qteretour { get; set; }
        [NotMapped]
        public string fournisseur { get; set; }
        public int ordre { get; set; }
        /// <summary>
        /// Nullable link to produit2; when it is null, the projection sets both size and colour
        /// labels to an empty string.
        /// </summary>
        public long? produit2id { get; set; }
        public virtual produit2 produit2 { get; set; }
        public int prodid { get; set; }
        [NotMapped]
        public string taillelibelle { get; set; }
        [NotMapped]
        public string couleurlibelle { get; set; }
        /// <summary>
        /// Has a column, but GetProduitInfo discards the stored value and recomputes it from
        /// totalttcnet and qte.
        /// </summary>
        public decimal ttcnet { get; set; }
        public decimal remise3 { get; set; }
        /// <summary>
        /// Has a column, but GetProduitInfo recomputes it as a percentage from totalht and
        /// totalhtnet.
        /// </summary>
        public decimal remiseglobal { get; set; }
        public int modestock { get; set; }
        public int? fabriquantid { get; set; }
        public virtual fabriquant fabriquant { get; set; }
        public int? emplacementid { get; set; }
        public virtual emplacement emplacement { get; set; }
        public int? typematiereid { get; set; }
        public virtual typematiere typematiere { get; set; }
        public decimal poids { get; set; }
        public decimal grammagegr { get; set; }
        public decimal largeurmm { get; set; }
        public decimal longueurm { get; set; }
        public int modereceptionid { get; set; }
        [NotMapped]
        public decimal qtereste { get; set; }
        [NotMapped]
        public ObservableCollection<detfbl> dtcts { get; set; }
    }
}
