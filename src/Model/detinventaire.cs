/*
 * Holds one stock-count row for a product, with an optional second product reference, at a site:
 * stockactuelle, stockreel and ecart, each mirrored by a second column, plus the purchase, sale
 * and cost prices used to value them. GetdetinventaireInfo takes a query over these rows and
 * projects each one into a new instance. The new instance copies the stored columns, adds each
 * pair of quantity columns into a global total, multiplies those totals by a chosen unit price to
 * fill the unmapped value fields, and reads display labels from related records. Because the
 * result is an IQueryable, nothing runs until the caller enumerates it.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Linq.Expressions;
using System;

namespace Galvalia.Model
{
    public  class detinventaire
    {
        /// <summary>
        /// datecreation starts at the local current time; in the projection, the object initializer
        /// runs after this constructor and overwrites it with the stored value.
        /// </summary>
        public detinventaire()
        {
            this.datecreation = DateTime.Now;
        }
       
        /// <summary>
        /// Each value field rounds both factors to six decimals before multiplying; the product
        /// itself is not rounded. The stock values use stockreel plus stockreel2, and the gap
        /// values use ecart plus ecart2. The pamp-based values fall back to dernachat when pamp is
        /// not positive, and the htnet values fall back to dernachat when prixrevient is not
        /// positive. The TTC values always use ttcachat, with no fallback.
        /// </summary>
        public static IQueryable<detinventaire> GetdetinventaireInfo(IQueryable<detinventaire> query)
        {
            // Example: stockreel 3, stockreel2 2, pamp 0 and dernachat 1.5 give valeurstock = 5 ×
            // 1.5 = 7.5. When produit2 is null, taillelibelle and couleurlibelle become empty
            // strings, and a stored emplacementid of 0 comes out as null.
            return query.Select(x => new detinventaire()
            {
                detinventaireid = x.detinventaireid,
                inventaireid = x.inventaireid,
                inventaire = x.inventaire,
                produit = x.produit,
                produitid = x.produitid,
                stockactuelle = x.stockactuelle,
                stockreel = x.stockreel,
                ecart = x.ecart,
                validee = x.validee,
                description = x.description,
                produit2id = x.produit2id,
                produit2 = x.produit2,
                pointer = x.pointer,
                pamp=x.pamp,
                dernachat=x.dernachat,
                htachat=x.htachat,
                ttcachat=x.ttcachat,
                htvente=x.htvente,
                ttcvente=x.ttcvente,
                prixrevient=x.prixrevient,
                stockactuel2=x.stockactuel2,
                stockreel2=x.stockreel2,
                ecart2=x.ecart2,

                qteglobal=x.stockactuelle+ x.stockactuel2,
                qtereelglobal=x.stockreel+ x.stockreel2,
                qteecartglobal=x.ecart+x.ecart2,

                valeurachat = Math.Round(x.stockreel+x.stockreel2, 6) * Math.Round(x.dernachat, 6),
                valeurecart = Math.Round(x.ecart + x.ecart2, 6) * Math.Round(x.pamp > 0 ? x.pamp : x.dernachat, 6),
                valeurstock = Math.Round(x.stockreel + x.stockreel2, 6) * Math.Round(x.pamp > 0 ? x.pamp : x.dernachat, 6),
                valeurstockhtnet = Math.Round(x.stockreel + x.stockreel2, 6) * Math.Round(x.prixrevient > 0 ? x.prixrevient : x.dernachat, 6),
                valeurecarthtnet = Math.Round(x.ecart + x.ecart2, 6) * Math.Round(x.prixrevient > 0 ? x.prixrevient : x.dernachat, 6),
                
                valeurachatttc = Math.Round(x.stockreel + x.stockreel2, 6) * Math.Round(x.ttcachat, 6),
                valeurecartttc = Math.Round(x.ecart + x.ecart2, 6) * Math.Round(x.ttcachat, 6),
                valeurstockttc = Math.Round(x.stockreel + x.stockreel2, 6) * Math.Round(x.ttcachat, 6),

                dateaffectaion=x.dateaffectaion,
                datecreation = x.datecreation,
                qteav=x.qteav,
                siteid=x.siteid,
                site=x.site,
                taillelibelle = x.produit2 != null ? x.produit2.taille.taillelibelle : "",
                couleurlibelle = x.produit2 != null ? x.produit2.couleur.couleurlibelle : "",
                fournisseurlibelle = x.produit.fournisseur.nom,
                lot = x.lot,
                dlc = x.dlc,
                qtesaisie = x.qtesaisie,
                famillelibelle = x.produit.famille.famillelibelle,
                sousfamillelibelle = x.produit.sousfamille.sousfamillelibelle,
                rayonlibelle = x.produit.category.categorylibelle,
                saisonlibelle = x.produit.category4.category4libelle,
                emplacementid= x.emplacementid!=0 ? x.emplacementid : null,
                emplacement= x.emplacement




            });

        }

        public long detinventaireid { get; set; }
        public long inventaireid { get; set; }
        public inventaire inventaire { get; set; }
        public long produitid { get; set; }
        public virtual produit produit { get; set; }
        public long? produit2id { get; set; }
        public virtual produit2 produit2 { get; set; }
        /// <summary>
        /// Paired with stockactuel2; their sum becomes qteglobal in the projection.
        /// </summary>
        public decimal stockactuelle { get; set; }
        [DefaultValue(0)]
        public decimal stockreel { get; set; }
        [DefaultValue(0)]
        public decimal ecart { get; set; }
        /// <summary>
        /// Second quantity set; every global total and value adds it to its first-column
        /// counterpart.
        /// </summary>
        public decimal stockactuel2 { get; set; }
        [DefaultValue(0)]
        public decimal stockreel2 { get; set; }
        [DefaultValue(0)]
        public decimal ecart2 { get; set; }
        public string description { get; set; }
        public bool validee { get; set; }
        public bool pointer { get; set; }
        public int siteid { get; set; }
        public virtual site site { get; set; }
        /// <summary>
        /// Used as the unit price for valeurstock and valeurecart only when greater than zero.
        /// </summary>
        public decimal pamp { get; set; }
        public decimal dernachat { get; set; }
        /// <summary>
        /// Used as the unit price for the htnet values only when greater than zero.
        /// </summary>
        public decimal prixrevient { get; set; }
        public decimal htachat { get; set; }
        public decimal ttcachat { get; set; }
        public decimal htvente { get; set; }
        public decimal ttcvente { get; set; }

        /// <summary>
        /// Unmapped fields stay zero unless the row was built by GetdetinventaireInfo.
        /// </summary>
        [NotMapped]
        public decimal valeurachat { get; set; }
        [NotMapped]
        public decimal valeurachatttc { get; set; }
        [NotMapped]
        public decimal valeurstock { get; set; }
        [NotMapped]
        public decimal valeurstockhtnet { get; set; }
        [NotMapped]
        public decimal valeurecarthtnet { get; set; }
        [NotMapped]
        public decimal valeurstockttc { get; set; }
        [NotMapped]
        public decimal valeurecart { get; set; }
        [NotMapped]
        public decimal valeurecartttc { get; set; }

        public DateTime dateaffectaion { get; set; }
        /// <summary>
        /// In the projection, datecreation is copied from the stored creation date.
        /// </summary>
        public DateTime datecreation { get; set; }
        public decimal qteav { get; set; }
        public string lot { get; set; }
        public DateTime? dlc { get; set; }
        public decimal? qtesaisie { get; set; }
        /// <summary>
        /// Nullable; the projection also turns a stored 0 into null.
        /// </summary>
        public int? emplacementid { get; set; }
        public virtual emplacement emplacement { get; set; }
        /// <summary>
        /// The label fields are filled only by the projection, through the product's related
        /// records.
        /// </summary>
        [NotMapped]
        public string fournisseurlibelle { get; set; }
        [NotMapped]
        public string famillelibelle { get; set; }
        [NotMapped]
        public string sousfamillelibelle { get; set; }
        [NotMapped]
        public string rayonlibelle { get; set; }
        [NotMapped]
        public string saisonlibelle { get; set; }
        [NotMapped]
        public string taillelibelle { get; set; }
        [NotMapped]
        public string couleurlibelle { get; set; }
        /// <summary>
        /// qteglobal, qtereelglobal and qteecartglobal each hold the sum of a first and second
        /// quantity column, computed in the projection.
        /// </summary>
        [NotMapped]
        public decimal qteglobal { get; set; }
        [NotMapped]
        public decimal qtereelglobal { get; set; }
        [NotMapped]
        public decimal qteecartglobal { get; set; }

    }
}
