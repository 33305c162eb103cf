/*
 * Describes one image attached to a product, with optional links to a colour and to a produit2
 * row. GetproduitimageInfo reshapes a query of images into new instances that carry their scalar
 * columns and navigation objects. The projection is only built here; it runs when the caller
 * enumerates the returned query.
 */
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;

namespace Galvalia.Model
{
    public class produitimage
    {
        [Key]
        public long produitimageid { get; set; }
        [Required]
        public string imagename { get; set; }
        public string urlimage { get; set; }
        public int position { get; set; }
        public long produitid { get; set; }
        public virtual produit produit { get; set; }
        public int? couleurid { get; set; }
        public virtual couleur couleur { get; set; }
        public int? couleurwebid { get; set; }
        public long? produit2id { get; set; }
        public virtual produit2 produit2 { get; set; }
        public long webid { get; set; }

        /// <summary>
        /// Copies every property, including the navigations, into a fresh instance per row. Returns
        /// null if building the query throws, so callers must handle a null result.
        /// </summary>
        public static IQueryable<produitimage> GetproduitimageInfo(System.Linq.IQueryable<produitimage> query)
        {
            try { 
            return query.Select(x => new produitimage
            {
                produitimageid = x.produitimageid,
                imagename = x.imagename,
                urlimage = x.urlimage,
                produitid = x.produitid,
                produit = x.produit,
                produit2id = x.produit2id,
                produit2 = x.produit2,
                couleurid  =x.couleurid,
                couleur = x.couleur,
                couleurwebid = x.couleurwebid,
                position = x.position,
                webid = x.webid,  
            });
        }   catch (Exception) { }
            return null;
        }
    }
}
