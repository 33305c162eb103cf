/*
 * Links a product to a barcode recorded as similar to it. Getproduitsimilaire projects a query
 * into new instances with the product attached, and returns null if building that query throws.
 */
using System;
using System.Linq;

namespace Galvalia.Model
{
    public class produitsimilaire
    {
        public long produitsimilaireid { get; set; }
        public long produitid { get; set; }
        public produit produit { get; set; }
        public string barcode { get; set; }

        public static IQueryable<produitsimilaire> Getproduitsimilaire(IQueryable<produitsimilaire> query)
        {
            try
            {
                return query.Select(x => new produitsimilaire
            {
                produitsimilaireid = x.produitsimilaireid,
                produitid = x.produitid,
                produit = x.produit,
                barcode = x.barcode,
            });
        }   catch (Exception) { return null; }

        }
    }
}
