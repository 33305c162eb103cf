/*
 * Defines an Entity Framework Core entity for a line that belongs to an fbr record: it references
 * a product, a site and optionally a detfbl line, a produit2 and a detffacture line, and stores
 * the quantity, unit prices, three discounts, four taxes plus VAT, and the totals. The static
 * projection builds fresh instances from a query, copying stored columns and navigations and
 * computing two derived values. Members marked NotMapped have no column; except ttcnet, they stay
 * null unless other code sets them.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Galvalia.Model
{
    public class detfbr
    {

        /// <summary>
        /// Returns a composed IQueryable rather than a list, so the Select runs in the same
        /// database query as the caller's filters. Members not assigned here (taxefamilleid,
        /// detffactureid, detffacture and the NotMapped strings and ids) are left at 0 or null in
        /// the results.
        /// </summary>
        public static IQueryable<detfbr> GetProduitInfo(IQueryable<detfbr> query)
        {
            return query.Select(x => new detfbr
            {
                detfbrid = x.detfbrid,
                produitid = x.produitid,
                produit = x.produit,
                fbrid = x.fbrid,
                fbr = x.fbr,
                ht = x.ht,
                qte = x.qte,
                qtetrans=x.qtetrans,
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
                detfblid = x.detfblid,
                detfbl = x.detfbl,
                siteid = x.siteid,
                site = x.site,
                dateproduction = x.dateproduction,
                date= x.date,
                dlc= x.dlc,
                lot= x.lot,
                description = x.description,
                ordre = x.ordre,
                produit2id = x.produit2id,
                produit2 = x.produit2,
                prodid = x.prodid,
                ttcnet = x.qte != 0 ? x.totalttcnet / x.qte : 0,
                remiseglobal = x.totalht>0? (1 - x.totalhtnet / x.totalht)* 100:  0,
                modestock=x.modestock,
                remise3=x.remise3,
            });

        }


        /// <summary>
        /// Primary key of the line.
        /// </summary>
        [Key]
        public long detfbrid { get; set; }
        public long fbrid { get; set; }
        public virtual fbr fbr { get; set; }

        public long produitid { get; set; }
        public virtual produit produit { get; set; }

        public int taxefamilleid { get; set; }

        /// <summary>
        /// The DataType attributes here only add display and validation metadata; they do not
        /// change how the decimals are stored.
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
        /// Nullable, so a line may exist without a linked detfbl line.
        /// </summary>
        public long? detfblid { get; set; }
        public virtual detfbl detfbl { get; set; }
        public decimal qtetrans { get; set; }
        public int siteid { get; set; }
        public virtual site site { get; set; }
        public DateTime date { get; set; }
        public DateTime? dlc { get; set; }
        public DateTime? dateproduction { get; set; }
        public String? description { get; set; }

        public String? lot { get; set; }
        [NotMapped]
        public String? fournisseur { get; set; }

        public int ordre { get; set; }
        public long? produit2id { get; set; }

        public virtual produit2? produit2 { get; set; }
        public long? detffactureid { get; set; }
        public virtual detffacture? detffacture { get; set; }

        [NotMapped]
        public String? taillelibelle { get; set; }
        [NotMapped]
        public String? couleurlibelle { get; set; }

        [NotMapped]
        public long? fblid { get; set; }
        [NotMapped]
        public long? ffactureid { get; set; }
        public int prodid { get; set; }
        /// <summary>
        /// Has no column, so it only holds a value on instances built by GetProduitInfo.
        /// </summary>
        [NotMapped]
        public decimal ttcnet { get; set; }
        public int modestock { get; set; }
        /// <summary>
        /// Unlike ttcnet, this property is mapped to a column. GetProduitInfo ignores the stored
        /// value and recomputes it from totalht and totalhtnet.
        /// </summary>
        public decimal remiseglobal { get; set; }    
    }
}
