/*
 * Maps one line row of an fdevis. The row links to a produit, to an optional produit2 and to a
 * taxefamilleid, and stores unit prices, quantity, two discounts, four taxes plus tva with their
 * amounts, and totals. Three NotMapped members hold values the database does not store.
 * GetProduitInfo fills them by projecting a query of rows into new detfdevis objects that copy
 * every stored column and navigation and add the computed unit net price and the size and colour
 * labels of produit2.
 */
using System.Linq;
using System.Linq.Expressions;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class detfdevis
    {
        [Key]
        public long detfdevisid { get; set; }
        public long fdevisid { get; set; }
        public virtual fdevis fdevis { get; set; }
        public long produitid { get; set; }
        public virtual produit produit { get; set; }
        public int taxefamilleid { get; set; }
        /// <summary>
        /// The DataType attributes on these amounts are metadata hints for formatting and display;
        /// they do not change the stored decimal values or how they are computed.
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
        public decimal qtetrans { get; set; }
        public string description { get; set; }
        public int ordre { get; set; }
        /// <summary>
        /// Nullable, so a line can exist without a produit2; GetProduitInfo then gives empty size
        /// and colour labels instead of failing on the missing navigation.
        /// </summary>
        public long? produit2id { get; set; }
        public virtual produit2 produit2 { get; set; }
        public int prodid { get; set; }
        /// <summary>
        /// Not stored, so it stays 0 unless the row came through GetProduitInfo.
        /// </summary>
        [NotMapped]
        public decimal ttcnet { get; set; }
        [NotMapped]
        public string taillelibelle { get; set; }
        [NotMapped]
        public string couleurlibelle { get; set; }
        /// <summary>
        /// Returns a deferred projection, so nothing is read until the caller enumerates it. Every
        /// stored column must be listed in the initializer, or it comes back at its default value.
        /// </summary>
        public static IQueryable<detfdevis> GetProduitInfo(IQueryable<detfdevis> query)
        {
            // ttcnet divides totalttcnet by qte, so 120 over 4 gives 30, and a qte of 0 gives 0
            // instead of a division by zero. The labels fall back to an empty string when
            // produit2, its taille or its couleur is null.
            return query.Select(x => new detfdevis
            {
                detfdevisid = x.detfdevisid,
                produitid = x.produitid,
                produit = x.produit,
                taxefamilleid = x.taxefamilleid,
                fdevisid = x.fdevisid,
                fdevis = x.fdevis,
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
                ordre = x.ordre,
                produit2id = x.produit2id,
                produit2 = x.produit2,
                prodid = x.prodid,

                ttcnet = x.qte != 0 ? x.totalttcnet / x.qte : 0,
                taillelibelle = x.produit2 != null ? (x.produit2.taille != null ? x.produit2.taille.taillelibelle : "") : "",
                couleurlibelle = x.produit2 != null ? (x.produit2.couleur != null ? x.produit2.couleur.couleurlibelle : "") : ""
            });
        }
    }
}
