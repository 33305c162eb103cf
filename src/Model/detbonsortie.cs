/*
 * Describes one line of an exit document (bonsortie), linking it to a product, an optional product
 * variant (produit2), an optional detfbl line, a site and its price, tax and quantity amounts. A
 * new line is stamped with the current session's site from mydbinit in the constructor.
 * GetProduitInfo turns a query of lines into a query of new detbonsortie objects that copy every
 * stored column. When mydbinit.Istaillecouleur is on, it also fills the unmapped taillelibelle and
 * couleurlibelle labels from the variant's size and colour. Both projections list the same
 * columns, so they must be edited together.
 */
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class detbonsortie
    {
        /// <summary>
        /// Only siteid is defaulted, so mydbinit.mysite must be set before any line is created;
        /// every other field starts at its type default.
        /// </summary>
        public detbonsortie()
        {
            siteid = mydbinit.mysite.siteid; 
        }
        /// <summary>
        /// Returns a deferred query built on the one passed in. Which projection is used is decided
        /// by the setting's value at call time, not when the query is later enumerated.
        /// </summary>
        public static IQueryable<detbonsortie> GetProduitInfo(IQueryable<detbonsortie> query)
        {
            // This check is the only thing that varies between the two returned queries; all other
            // assigned members are the same.
            if (mydbinit.Istaillecouleur)
            {

                // For a line with a variant, the labels come from produit2.taille.taillelibelle
                // and produit2.couleur.couleurlibelle. A line with a null produit2 gets "" for
                // both.
                return query.Select(x => new detbonsortie
                {
                    detbonsortieid = x.detbonsortieid,
                    bonsortieid = x.bonsortieid,
                    bonsortie = x.bonsortie,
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
                    detfblid = x.detfblid,
                    detfbl = x.detfbl,
                    ordre = x.ordre,
                    produit2id = x.produit2id,
                    produit2 = x.produit2,
                    prodid = x.prodid,
                    dlc = x.dlc,
                    lot = x.lot,
                    taillelibelle = x.produit2 != null? x.produit2.taille.taillelibelle:"" ,
                    couleurlibelle = x.produit2 != null? x.produit2.couleur.couleurlibelle:"" ,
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

                // Same copy without the two label assignments, so taillelibelle and couleurlibelle
                // stay null on every projected line.
                return query.Select(x => new detbonsortie
                {
                    detbonsortieid = x.detbonsortieid,
                    bonsortieid = x.bonsortieid,
                    bonsortie = x.bonsortie,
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
                    detfblid = x.detfblid,
                    detfbl = x.detfbl,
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
        public long detbonsortieid { get; set; }

        public long bonsortieid { get; set; }

        public virtual bonsortie bonsortie { get; set; }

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

        /// <summary>
        /// Optional link to a detfbl line; null when the exit line is not tied to one. Both
        /// projections copy the id and the object.
        /// </summary>
        public long? detfblid { get; set; }
        public detfbl detfbl { get; set; }

        public int siteid { get; set; }

        public virtual site site { get; set; }

        public DateTime date { get; set; }


        public string description { get; set; }

        public int ordre { get; set; }

        public long? produit2id { get; set; }
        public virtual produit2 produit2 { get; set; }

        public int prodid { get; set; }
        /// <summary>
        /// Has no stored column and is not assigned by either projection, so it stays null on lines
        /// returned by GetProduitInfo unless other code sets it.
        /// </summary>
        [NotMapped]
        public string uniteprod { get; set; }



        public DateTime? dlc { get; set; }
        public string lot { get; set; }
        /// <summary>
        /// Neither label has a stored column. On lines read from a query, they get a value only
        /// through the Istaillecouleur branch of GetProduitInfo.
        /// </summary>
        [NotMapped]
        public string taillelibelle { get; set; }
        [NotMapped]
        public string couleurlibelle { get; set; }

        public int modestock { get; set; }


    }
}
