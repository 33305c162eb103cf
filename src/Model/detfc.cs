/*
 * Defines a line entity mapped by Entity Framework Core, keyed by detfcid and linked to fcommande,
 * produit, an optional detfdevis, site and an optional produit2, along with a static helper that
 * rewrites a query over such lines. GetProduitInfo appends a Select that copies the stored columns
 * and computes unite, ttcnet, taillelibelle, couleurlibelle and remiseglobal from related rows and
 * totals. The result stays an IQueryable, so nothing runs until the caller enumerates it. The
 * NotMapped values exist only on objects produced through that projection.
 */
using System;
using System.Linq;
using System.Windows;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Baml2006;
using System.Windows.Ink;
using Syncfusion.Data;
using Microsoft.EntityFrameworkCore;
using Syncfusion.UI.Xaml.Grid;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;
using System.Windows.Input;
using System.Linq.Expressions;

namespace Galvalia.Model
{
    public class detfc
    {
        /// <summary>
        /// Returns the input query with a projection appended, or null if building it throws, so
        /// callers must check for null before enumerating. Filters, ordering or paging applied
        /// before or after the call compose into the same query.
        /// </summary>
        public static IQueryable<detfc> GetProduitInfo(IQueryable<detfc> query)
        {
            try
            {
                departmentContext departmentContext = new departmentContext();
                // Each row is rebuilt field by field, so a property added to the class must be
                // added here too or it comes back at its default. ttcnet divides totalttcnet by
                // qte: 50 over 4 gives 12.5, and the result is 0 when qte is 0. remiseglobal is
                // the percentage of totalht removed to reach totalhtnet: 200 and 150 give (1 -
                // 0.75) * 100 = 25. It is 0 when totalht is not above 0. taillelibelle and
                // couleurlibelle are empty strings when produit2 is absent.
                var res = query.Select(x => new detfc
                {
                    detfcid = x.detfcid,
                    produitid = x.produitid,
                    produit = x.produit,
                    taxefamilleid = x.taxefamilleid,
                    fcommandeid = x.fcommandeid,
                    fcommande = x.fcommande,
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
                    detfdevisid = x.detfdevisid,
                    detfdevis = x.detfdevis,
                    siteid = x.siteid,
                    site = x.site,
                    date = x.date,
                    description = x.description,
                    unite = x.produit.unite,
                    ordre = x.ordre,
                    produit2 = x.produit2,
                    produit2id = x.produit2id,
                    prodid = x.prodid,
                    ttcnet = x.qte != 0 ? x.totalttcnet / x.qte : 0,
                    taillelibelle = x.produit2 != null ? x.produit2.taille.taillelibelle : "",
                    couleurlibelle = x.produit2 != null ? x.produit2.couleur.couleurlibelle : "",
                    modestock = x.modestock,
                    remise3 = x.remise3,
                    remiseglobal = x.totalht > 0 ? (1 - (x.totalhtnet / x.totalht)) * 100 : 0,


                });
                return res;
            }
            catch (Exception)
            {
                // Null is the only failure signal, and no exception detail is passed on.
                return null;
            }

        }
        /// <summary>
        /// Primary key that EF Core uses to identify and track each line.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Key]
        public long detfcid { get; set; }
        /// <summary>
        /// Required link to the parent fcommande, paired with the virtual fcommande navigation by
        /// EF Core naming convention.
        /// </summary>
        public long fcommandeid { get; set; }
        public virtual fcommande fcommande { get; set; }
        public long produitid { get; set; }
        public virtual produit produit { get; set; }
        public int taxefamilleid { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)]
        public decimal ht { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)]
        public decimal ttc { get; set; }
        /// <summary>
        /// qte is decimal, so fractional quantities are allowed, and GetProduitInfo divides
        /// totalttcnet by it. The Currency DataType attribute is only metadata and does not change
        /// the column type.
        /// </summary>
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)]
        public decimal qte { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)]
        public decimal totalht { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)]
        public decimal remise { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)]
        public decimal remise2 { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)]
        public decimal totalhtnet { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)]
        public decimal taxe1 { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)]
        public decimal vtaxe1 { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)]
        public decimal taxe2 { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)]
        public decimal vtaxe2 { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)]
        public decimal taxe3 { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)]
        public decimal vtaxe3 { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)]
        public decimal taxe4 { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)]
        public decimal vtaxe4 { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)]
        public decimal tva { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)]
        public decimal vtva { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)]
        public decimal totalttc { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)]
        public decimal totalttcnet { get; set; }
        /// <summary>
        /// Nullable, so a line may exist without any detfdevis.
        /// </summary>
        public long? detfdevisid { get; set; }
        public virtual detfdevis detfdevis { get; set; }
        [System.ComponentModel.DataAnnotations.DataType(System.ComponentModel.DataAnnotations.DataType.Currency)]
        public decimal qtetrans { get; set; }
        public int siteid { get; set; }
        public virtual site site { get; set; }
        public DateTime date { get; set; }
        public string description { get; set; }
        /// <summary>
        /// Not stored; GetProduitInfo copies it from produit.unite, and it stays null on entities
        /// loaded any other way.
        /// </summary>
        [NotMapped]
        public virtual unite unite { get; set; }
        public int ordre { get; set; }
        /// <summary>
        /// Nullable; lines without produit2 get empty taillelibelle and couleurlibelle in
        /// GetProduitInfo.
        /// </summary>
        public long? produit2id { get; set; }
        public virtual produit2 produit2 { get; set; }
        public int prodid { get; set; }
        /// <summary>
        /// Not stored; holds totalttcnet per unit of qte and is set only by GetProduitInfo.
        /// </summary>
        [NotMapped]
        public decimal ttcnet { get; set; }
        [NotMapped]
        public string taillelibelle { get; set; }
        [NotMapped]
        public string couleurlibelle { get; set; }
        public decimal remise3 { get; set; }
        /// <summary>
        /// Stored column, but GetProduitInfo recomputes it from totalht and totalhtnet, so
        /// projected rows can differ from the saved value.
        /// </summary>
        public decimal remiseglobal { get; set; }
        public int modestock { get; set; }
    }
}
