/*
 * Describes one line of an entry document (bonentree), linking it to a product, an optional
 * product variant (produit2), a site and its price, tax and quantity amounts. GetProduitInfo turns
 * a query of lines into a query of new detbonentree objects that copy every stored column. When
 * the mydbinit.Istaillecouleur setting is on, the projection also fills the unmapped taillelibelle
 * and couleurlibelle labels from the variant's size and colour. When the setting is off, those
 * labels stay null. Both projections list the same columns, so a column added to the class has to
 * be added to both initializers.
 */
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using MahApps.Metro.Controls;

namespace Galvalia.Model
{
    public class detbonentree
    {
        /// <summary>
        /// The setting is read once, at the moment this method is called. Changing
        /// mydbinit.Istaillecouleur afterwards does not affect a query this method has already
        /// returned, because the branch is chosen before the query is enumerated.
        /// </summary>
        public static IQueryable<detbonentree> GetProduitInfo(IQueryable<detbonentree> query)
        {
            // The two branches differ only in the two label assignments; every other assigned
            // member is identical.
            if (mydbinit.Istaillecouleur)
            {
                // For a line with produit2id set, taillelibelle and couleurlibelle come from
                // produit2.taille and produit2.couleur. For a line whose produit2 is null, both
                // become the empty string rather than null, so display code sees "" for lines that
                // have no variant.
                return query.Select(x => new detbonentree
                {
                    detbonentreeid = x.detbonentreeid,
                    bonentreeid = x.bonentreeid,
                    bonentree = x.bonentree,
                    produitid = x.produitid,
                    produit = x.produit,
                    ht = x.ht,
                    ttc = x.ttc,
                    qte = x.qte,
                    totalht = x.totalht,
                    totalttc = x.totalttc,
                    siteid = x.siteid,
                    site = x.site,
                    date = x.date,
                    description = x.description,
                    ordre = x.ordre,
                    produit2id = x.produit2id,
                    produit2 = x.produit2,
                    taillelibelle=x.produit2 != null? x.produit2.taille.taillelibelle:"" ,
                    couleurlibelle = x.produit2 != null? x.produit2.couleur.couleurlibelle:"" ,
                    prodid = x.prodid,
                    dlc = x.dlc,
                    lot = x.lot,
                    modestock = x.modestock,
                    remise = x.remise,
                    totalhtnet = x.totalhtnet,
                    totalttcnet = x.totalttcnet,
                    ttcnet = x.ttcnet,
                    taxe1 = x.taxe1,
                    taxe2 = x.taxe2,
                    taxe3 = x.taxe3,
                    taxe4 = x.taxe4,
                    tva = x.tva,
                    vtaxe1 = x.vtaxe1,
                    vtaxe2 = x.vtaxe2,
                    vtaxe3 = x.vtaxe3,
                    vtaxe4 = x.vtaxe4,
                    vtva = x.vtva

                });
            }
            else
            {
                // No labels are assigned here, so taillelibelle and couleurlibelle remain null on
                // every projected line.
                return query.Select(x => new detbonentree
                {
                    detbonentreeid = x.detbonentreeid,
                    bonentreeid = x.bonentreeid,
                    bonentree = x.bonentree,
                    produitid = x.produitid,
                    produit = x.produit,
                    ht = x.ht,
                    ttc = x.ttc,
                    qte = x.qte,
                    totalht = x.totalht,
                    totalttc = x.totalttc,
                    siteid = x.siteid,
                    site = x.site,
                    date = x.date,
                    description = x.description,
                    ordre = x.ordre,
                    produit2id = x.produit2id,
                    produit2 = x.produit2,
                    prodid = x.prodid,
                    dlc = x.dlc,
                    lot = x.lot,
                    modestock = x.modestock,
                    remise = x.remise,
                    totalhtnet = x.totalhtnet,
                    totalttcnet = x.totalttcnet,
                    ttcnet = x.ttcnet,
                    taxe1 = x.taxe1,
                    taxe2 = x.taxe2,
                    taxe3 = x.taxe3,
                    taxe4 = x.taxe4,
                    tva = x.tva,
                    vtaxe1 = x.vtaxe1,
                    vtaxe2 = x.vtaxe2,
                    vtaxe3 = x.vtaxe3,
                    vtaxe4 = x.vtaxe4,
                    vtva = x.vtva

                });
            }
        }


        [Key]
        public long detbonentreeid { get; set; }

        public long bonentreeid { get; set; }

        public virtual bonentree bonentree { get; set; }

        public long produitid { get; set; }

        public virtual produit produit { get; set; }

        [DataType(DataType.Currency)]
        public decimal ht { get; set; }

        
        [DataType(DataType.Currency)]
        public decimal totalht { get; set; }
        [DataType(DataType.Currency)]
        public decimal ttc { get; set; }

        [DataType(DataType.Currency)]
        public decimal totalttc { get; set; }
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
        public decimal remise { get; set; }

        [DataType(DataType.Currency)]
        public decimal totalhtnet { get; set; }
        [DataType(DataType.Currency)]
        public decimal totalttcnet { get; set; }
        public decimal ttcnet { get; set; }
        [DataType(DataType.Currency)]
        public decimal qte { get; set; }

        public int siteid { get; set; }

        public virtual site site { get; set; }

        public DateTime date { get; set; }

        public string description { get; set; }

        public int ordre { get; set; }


        /// <summary>
        /// Nullable: a line can point to a base product only, with no variant. In that case the
        /// labels above fall back to "".
        /// </summary>
        public long? produit2id { get; set; }
        public virtual produit2 produit2 { get; set; }
       
        public int prodid { get; set; }
      

        public DateTime? dlc { get; set; }
        public string lot { get; set; }
        /// <summary>
        /// The two labels below have no stored column; on lines read from a query, only the
        /// projection in GetProduitInfo gives them a value.
        /// </summary>
        [NotMapped]
        public string taillelibelle { get; set; }
        [NotMapped]
        public string couleurlibelle { get; set; }
        public int modestock { get; set; }



    }
}
