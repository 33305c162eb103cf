/*
 * Defines a product subfamily under a famille, with required labels, ordering, blocking and web
 * flags, and a remise with its own block flag. It also holds two optional dates. GetInfo narrows a
 * query to a projection of most fields and returns null if building that projection throws.
 */
using System;
using System.Linq;

namespace Galvalia.Model
{
    public class sousfamille
    {
        
        public static IQueryable<sousfamille> GetInfo(IQueryable<sousfamille> query)
        {
            // The try only covers building the query. Because Select is deferred, errors raised
            // while the result is enumerated reach the caller, not this catch.
            try
            {
                // image, retourbloque and webid are not copied, so projected instances hold null,
                // false and 0 for them.
                return query.Select(x => new sousfamille()
                {
                    sousfamilleid = x.sousfamilleid,
                    sousfamillelibelle = x.sousfamillelibelle,
                    familleid = x.familleid,
                    famille= x.famille,
                    libellecourt = x.libellecourt,
                    bloque = x.bloque,
                    ordre = x.ordre,
                    description = x.description,
                    Isselected = x.Isselected,
                    hideinweb = x.hideinweb,
                    remise = x.remise,
                    remisebloque = x.remisebloque,
                    datedebut = x.datedebut,
                    datefin = x.datefin,
                    libelleweb = x.libelleweb,
                });
            }
            catch(Exception)
            {
                // Callers must handle a null result as well as an empty query.
                return null;
            }
        }
        public int sousfamilleid { get; set; }
        [System.ComponentModel.DataAnnotations.Required]
        public string sousfamillelibelle { get; set; }
        [System.ComponentModel.DataAnnotations.Required]
        public string libellecourt { get; set; }
        public string description { get; set; }
        public int familleid { get; set; }
        public virtual famille famille { get; set; }
        public byte[] image { get; set; }
        [System.ComponentModel.DefaultValue(0)]
        public int ordre { get; set; }
        [System.ComponentModel.DefaultValue(false)]
        public bool bloque { get; set; }
        /// <summary>
        /// NotMapped: Isselected has no column and exists only on in-memory instances.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public bool Isselected { get; set; }
        public decimal remise { get; set; }
        public bool remisebloque { get; set; }
        /// <summary>
        /// datedebut and datefin are nullable, so either date may be absent.
        /// </summary>
        public DateTime? datedebut { get; set; }
        public DateTime? datefin { get; set; }
        public bool hideinweb { get; set; }
        public bool retourbloque { get; set; }
        /// <summary>
        /// webid is a plain long that reads 0 on an instance where it was never set.
        /// </summary>
        public long webid { get; set; }
        public string libelleweb { get; set; }

    }
}
