/*
 * Models a detail line of a codesoldepromo tied to a product, an optional second product and an
 * old price, with up to five remise and prixttc pairs. GetdetInfo builds a projection over a query
 * in which each higher remise level falls back to the nearest lower level above zero. The query
 * runs only when the result is enumerated.
 */
using System;
using System.Linq;

namespace Galvalia.Model
{
    public class detcodesoldepromo
    {

        public static IQueryable<detcodesoldepromo> GetdetInfo(IQueryable<detcodesoldepromo> query)
        {
            try
            {
                // Neither produit nor produit2 is copied, so both stay null in projected rows, as
                // do the four label strings. A remiseN above zero is kept, while zero or a
                // negative value falls back down the chain and always ends at remise. For example,
                // remise 10, remise2 0, remise3 15, remise4 0 and remise5 0 give 10, 10, 15, 15
                // and 15. The prixttc2 to prixttc5 values are copied with no such fallback.
                return query.Select(x => new detcodesoldepromo()
                {
                    detcodesoldepromoid = x.detcodesoldepromoid,
                    codesoldepromoid = x.codesoldepromoid,
                    codesoldepromo = x.codesoldepromo,
                    produitid = x.produitid,                    
                    remise = x.remise,
                    prixttc = x.prixttc,
                    ancienprix = x.ancienprix,
                    qtestock = x.qtestock,
                    produit2id = x.produit2id,
                    ordre = x.ordre,
                    remise2 = x.remise2 > 0 ? x.remise2 : x.remise,
                    remise3 = x.remise3 > 0 ? x.remise3 : x.remise2 > 0 ? x.remise2 : x.remise,
                    remise4 = x.remise4 > 0 ? x.remise4 : x.remise3 > 0 ? x.remise3 : x.remise2 > 0 ? x.remise2 : x.remise,
                    remise5 = x.remise5 > 0 ? x.remise5 : x.remise4 > 0 ? x.remise4 : x.remise3 > 0 ? x.remise3 : x.remise2 > 0 ? x.remise2 : x.remise,                
                    prixttc2 = x.prixttc2,
                    prixttc3 = x.prixttc3,
                    prixttc4 = x.prixttc4,
                    prixttc5 = x.prixttc5,
                });
            }
            catch (Exception)
            {

                // This is reached when building the projection throws, as it does for a null
                // query, and the caller then gets null.
                return null;
            }
        }


        public long detcodesoldepromoid { get; set; }
        public int codesoldepromoid { get; set; }
        public codesoldepromo codesoldepromo { get; set; }

        public long produitid { get; set; }
        public produit produit { get; set; }

        public Nullable<long> produit2id { get; set; }
        public produit2 produit2 { get; set; }

        public decimal ancienprix { get; set; }
        public decimal remise { get; set; }        
        public decimal remise2 { get; set; }        
        public decimal remise3 { get; set; }        
        public decimal remise4 { get; set; }        
        public decimal remise5 { get; set; }
        public decimal prixttc { get; set; }        
        public decimal prixttc2 { get; set; }        
        public decimal prixttc3 { get; set; }        
        public decimal prixttc4 { get; set; }        
        public decimal prixttc5 { get; set; }

        /// <summary>
        /// NotMapped keeps these six properties out of the database mapping, so they hold values
        /// only when code sets them.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public decimal qtestock { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string? famillelibelle { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string? sousfamillelibelle { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string? fournisseurlibelle { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string? saisonlibelle { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public int ordre { get; set; }

    }
}
