/*
 * Defines one line of a favoir: a product and quantity, unit prices, three discounts, four taxes
 * plus VAT with their amounts, and gross and net totals. It also holds optional links to a
 * detffacture line and a detfbr line. GetProduitInfo takes a query over these lines and projects
 * each one into a new detfavoir. The projection copies the stored columns and navigation
 * references and fills the three NotMapped fields: invoice number, net unit price and overall
 * discount percentage. The result is still an IQueryable, so nothing runs until the caller
 * enumerates it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Web;
using System.Linq.Expressions;

namespace Galvalia.Model
{
    public class detfavoir
    {
        /// <summary>
        /// Copies each column and navigation reference one by one, and works out ffacturenumero,
        /// ttcnet and remiseglobal inside the same expression. Both divisions are guarded by a test
        /// on the divisor, so a line with qte 0 or totalht 0 gives 0 instead of failing. Any new
        /// column must be added to this list, or lines read through this method will have it at its
        /// default.
        /// </summary>
        public static IQueryable<detfavoir> GetProduitInfo(IQueryable<detfavoir> query)
        {

            return query.Select(x => new detfavoir
            {
                detfavoirid = x.detfavoirid,
                produitid = x.produitid,
                produit = x.produit,
                taxefamilleid = x.taxefamilleid,
                favoirid = x.favoirid,
                favoir = x.favoir,
                ht = x.ht,
                qte = x.qte,
                qtetrans = x.qtetrans,
                totalht = x.totalht,
                totalhtnet = x.totalhtnet,
                ttc = x.ttc,
                remise = x.remise,
                remise2 = x.remise2,
                remise3 = x.remise3,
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
                detffactureid = x.detffactureid,
                detffacture = x.detffacture,
                detfbrid = x.detfbrid,
                detfbr = x.detfbr,
                siteid = x.siteid,
                site = x.site,
                date = x.date,
                description = x.description,
                ffacturenumero = x.detffacture.ffacture.ffacturenumero.ToString(),
                ordre = x.ordre,
                produit2id = x.produit2id,
                produit2 = x.produit2,
                prodid = x.prodid,
                ttcnet = x.qte != 0 ? x.totalttcnet / x.qte : 0,
                dlc = x.dlc,
                lot = x.lot,
                modestock = x.modestock,
                remiseglobal = x.totalht > 0 ? ((1 - (x.totalhtnet / x.totalht)) * 100) : 0,
            });

        }

        /// <summary>
        /// Primary key of the line.
        /// </summary>
        [Key]
        public Int64 detfavoirid { get; set; }
        /// <summary>
        /// Foreign key to the parent favoir; the favoir navigation below is its reference.
        /// </summary>
        public Int64 favoirid { get; set; }
        public virtual favoir favoir { get; set; }
        public Int64 produitid { get; set; }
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
        public decimal remise3 { get; set; }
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
        /// Both links are nullable, so a line may point to a detfbr line, a detffacture line, both
        /// or neither.
        /// </summary>
        public Nullable<Int64> detfbrid { get; set; }
        public virtual detfbr detfbr { get; set; }
        public Nullable<Int64> detffactureid { get; set; }
        public virtual detffacture detffacture { get; set; }
        public decimal qtetrans { get; set; }
        public int siteid { get; set; }
        public virtual site site { get; set; }
        public DateTime date { get; set; }
        public string description { get; set; }
        /// <summary>
        /// Set only by GetProduitInfo, which reads ffacturenumero from the ffacture that owns the
        /// linked detffacture line and turns it into text.
        /// </summary>
        [NotMapped]
        public string ffacturenumero { get; set; }
        public int ordre { get; set; }
        public Nullable<Int64> produit2id { get; set; }
        public virtual produit2 produit2 { get; set; }
        public int prodid { get; set; }
        /// <summary>
        /// Net unit price, computed as totalttcnet / qte. A line with qte 0 gives 0 and avoids
        /// dividing by zero. Example: 120 over 4 gives 30.
        /// </summary>
        [NotMapped]
        public decimal ttcnet { get; set; }
        /// <summary>
        /// Nullable, so a line may have no dlc date.
        /// </summary>
        public Nullable<DateTime> dlc { get; set; }
        public string lot { get; set; }
        public int modestock { get; set; }
        /// <summary>
        /// Overall discount in percent, from how far totalhtnet falls below totalht. Example:
        /// totalht 200 and totalhtnet 150 give (1 - 0.75) * 100 = 25. Set only by GetProduitInfo,
        /// and a line with totalht 0 or below gets 0.
        /// </summary>
        [NotMapped]
        public decimal remiseglobal { get; set; }
    }
}
