/*
 * Defines a product variant entity tied to a product, a size and a colour, with two helpers that
 * reshape an IQueryable of variants without running it. GetProduit2Info projects each row into a
 * new instance, filling the unmapped size and colour labels from the navigations and defaulting an
 * empty barcode to the id. GetProduit2stk does the same after left-joining stock rows, so each
 * variant also carries a stock quantity and colour code.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Galvalia.Model
{
    public class produit2
    {
        /// <summary>
        /// Only composes a projection; the query runs when the caller enumerates it, so the catch
        /// covers errors raised while composing it, and callers get null in that case.
        /// </summary>
        public static IQueryable<produit2> GetProduit2Info(IQueryable<produit2> query)
        {
            try
            {
                // Barcode rule example: a row with id 57 and a null or empty barcode2 comes out
                // with barcode2 "57"; a non-empty barcode2 is kept as is.
                return query.Select(x => new produit2
                {
                    produit2id = x.produit2id,
                    produit2code = x.produit2code,
                    libelle = x.libelle,
                    barcode2 = string.IsNullOrEmpty(x.barcode2) ? x.produit2id.ToString() : x.barcode2,
                    produitid = x.produitid,
                    produit = x.produit,
                    tailleid = x.tailleid,
                    taille = x.taille,
                    couleurid = x.couleurid,
                    couleur = x.couleur,
                    ordree = x.ordree,
                    ismasque = x.ismasque,
                couleurlibelle = x.couleur.couleurlibelle,
                taillelibelle = x.taille.taillelibelle,
                couleurlibelleweb = x.couleurlibelleweb,
                couleurwebid=x.couleurwebid,
                couleurweb=x.couleurweb
                });
            }
            catch (Exception)
            {
                return null;
            }
        }
        public static IQueryable<produit2> GetProduit2stk(IQueryable<produit2> query, IQueryable<stock> myquery)
        {
            try
            {
                // Starts as myquery ordered by produit2id; when mycalcul.Count on it returns more
                // than zero, it is replaced by myquery filtered to rows with a non-null
                // produit2id, which drops that ordering.
                IQueryable<stock> mystock = myquery.OrderBy(x => x.produit2id);

                if (mycalcul.Count(mystock) > 0)
                {
                    mystock = myquery.Where(x => x.produit2id != null);
                }

                // GroupJoin then SelectMany over DefaultIfEmpty is a left outer join: each variant
                // is kept once per matching stock row, or once with a null row that becomes
                // qtestock 0. Example: variant 12 with stock rows of 3 and 5 yields two rows, 3
                // and 5; a variant with no stock yields one row with 0.
                var dd = query
                       .GroupJoin(
                           mystock,
                            x => x.produit2id,
                           detail => detail.produit2id,
                           (x, Details) => new
                           {
                               x,
                               Details
                           })
                       .SelectMany(
                          h => h.Details.DefaultIfEmpty(),
                          (g, m) => new
                          {
                              produit2id = g.x.produit2id,
                              produit2code = g.x.produit2code,
                              libelle = g.x.libelle,
                              barcode2 = g.x.barcode2,
                              produitid = g.x.produitid,
                              produit = g.x.produit,
                              tailleid = g.x.tailleid,
                              taille = g.x.taille,
                              couleurid = g.x.couleurid,
                              couleur = g.x.couleur,
                              ordree = g.x.ordree,
                              ismasque = g.x.ismasque,
                              couleurlibelle = g.x.couleur.couleurlibelle,
                              taillelibelle = g.x.taille.taillelibelle,

                              qtestock = m == null ? 0 : m.qtestock,
                              couleurcode = g.x.couleur.couleurcode

                          }

                       );

                // Rebuilds produit2 instances from the anonymous join rows so callers keep the
                // entity type; the barcode fallback is applied here, and the web colour fields are
                // not carried over.
                return dd.Select(x => new produit2()
                {
                    produit2id = x.produit2id,
                    produit2code = x.produit2code,
                    libelle = x.libelle,
                    barcode2 = string.IsNullOrEmpty(x.barcode2) ? x.produit2id.ToString() : x.barcode2,
                    produitid = x.produitid,
                    produit = x.produit,
                    tailleid = x.tailleid,
                    taille = x.taille,
                    couleurid = x.couleurid,
                    couleur = x.couleur,
                    ordree = x.ordree,
                    ismasque = x.ismasque,
                    couleurlibelle = x.couleurlibelle,
                    taillelibelle = x.taillelibelle,

                    qtestock = x.qtestock,
                    couleurcode = x.couleurcode

                });
            }
            catch (Exception)
            {
                return null;
            }
        }
       

        public long produit2id { get; set; }
        [Required]
        public string produit2code { get; set; }
        public string libelle { get; set; }
        public string barcode2 { get; set; }
        /// <summary>
        /// Each scalar id sits beside a virtual navigation to the related row; the projections copy
        /// both.
        /// </summary>
        public long produitid { get; set; }
        public virtual produit produit { get; set; }

        public int tailleid { get; set; }
        public virtual taille taille { get; set; }

        public int couleurid { get; set; }
        public virtual couleur couleur { get; set; }
        public int ordree { get; set; }

        /// <summary>
        /// DefaultValue is only component metadata and assigns nothing; a new instance is false
        /// because that is the bool default.
        /// </summary>
        [DefaultValue(false)]
        public bool ismasque { get; set; }

        /// <summary>
        /// NotMapped members have no column and are filled only by the projections above.
        /// </summary>
        [NotMapped]
        public string taillelibelle { get; set; }
        [NotMapped]
        public string couleurlibelle { get; set; }

        public long webid { get; set; }

        public string couleurlibelleweb { get; set; }
        
        /// <summary>
        /// Nullable, so a variant may have no separate web colour; couleurweb is the matching
        /// navigation.
        /// </summary>
        public int? couleurwebid { get; set; }
        public virtual couleur couleurweb { get; set; }

        [NotMapped]
        public decimal qtestock { get; set; }
        [NotMapped]
        public string couleurcode { get; set; }



    }
}
