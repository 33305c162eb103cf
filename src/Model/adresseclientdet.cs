/*
 * Entity for a client address row, with a static helper that projects each row of a query into a
 * fresh typed instance, field by field, including the client navigation. Callers pass in any
 * IQueryable of this type and get back the same rows, unfiltered and unordered.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class adresseclientdet
    {
        public adresseclientdet() { }

        #region properties

        /// <summary>
        /// Builds one new object per row inside Select, so the query provider can translate it. A
        /// property that is added to the class but left out of this list comes back at its default
        /// value.
        /// </summary>
        public static IQueryable<adresseclientdet> GetProduitInfo(IQueryable<adresseclientdet> query)
        {
            return query.Select(x => new adresseclientdet // objet typé 
            {
                adresseclientdetid = x.adresseclientdetid,
                clientid = x.clientid,
                client = x.client,
                libelle = x.libelle,
                adresse = x.adresse,
                ville = x.ville,
                description = x.description,
                priorite = x.priorite,
                tel = x.tel,
                email = x.email,
                fax = x.fax,
                latitude = x.latitude,
                longitude = x.longitude,
            });
        }

              /// <summary>
              /// Primary key of the address row.
              /// </summary>
              [Key]
        public long adresseclientdetid { get; set; }

        public long clientid { get; set; } // ClientId
        /// <summary>
        /// Navigation paired with clientid; the projection copies it as well.
        /// </summary>
        public virtual client client { get; set; }

        public string libelle { get; set; }
        public string adresse { get; set; }
        public string ville { get; set; }
        public string tel { get; set; }
        public string email { get; set; }
        public string fax { get; set; }
        /// <summary>
        /// Stored as double, so an address with no coordinates reads as 0.
        /// </summary>
        public double latitude { get; set; }
        public double longitude { get; set; }
        public string description { get; set; }
        public int priorite { get; set; }

        #endregion
    }
}
