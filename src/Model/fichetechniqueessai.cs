/*
 * Describes a test technical sheet record and a flat detail row, and offers a helper that rebuilds
 * sheet records from a query. The sheet points to its nomenclatureessai through both an id and a
 * navigation property. GetfichetechniqueessaiInfo takes an IQueryable, projects each element into
 * a new fichetechniqueessai with every property copied, and returns the query without running it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Galvalia.Model
{
    public class fichetechniqueessai
    {
        [Key]
        public int fichetechniqueessaiid { get; set; }
        public string libelle { get; set; }
        public string natureproduit { get; set; }
        public int nomenclatureessaiid { get; set; }
        public virtual nomenclatureessai nomenclatureessai { get; set; }
        public DateTime datecreation { get; set; }
        public DateTime datedeveloppement { get; set; }
        /// <summary>
        /// Nullable, unlike datecreation and datedeveloppement, so a sheet can carry no send date
        /// at all.
        /// </summary>
        public DateTime? dateenvoi { get; set; }
        public string ph { get; set; }
        public string viscosite { get; set; }
        public string couleurlibelle { get; set; }
        public string odeurlibelle { get; set; }
        public bool centrifugeuse { get; set; }
        public bool etuve { get; set; }
        public bool temperatureambiante { get; set; }
        public string observation { get; set; }
        public string inciname { get; set; }
        public string resultat1 { get; set; }
        public string resultat2 { get; set; }
        public string resultat3 { get; set; }
        /// <summary>
        /// Stamps the local time at construction; in the projection below the object initializer
        /// runs after this and overwrites datecreation with the source value.
        /// </summary>
        public fichetechniqueessai()
        {
            datecreation = DateTime.Now;
        }

        public static IQueryable<fichetechniqueessai> GetfichetechniqueessaiInfo(IQueryable<fichetechniqueessai> query)
        {

            IQueryable<fichetechniqueessai> _Query = null;
            // Only building the query is guarded here: Select is deferred, so errors raised later
            // while the caller enumerates are not caught, whereas a null query makes Select throw
            // at once and the method returns null.
            try
            {
                _Query = query.Select(x => new fichetechniqueessai
                {
                    fichetechniqueessaiid = x.fichetechniqueessaiid,
                    nomenclatureessaiid = x.nomenclatureessaiid,
                    nomenclatureessai = x.nomenclatureessai,
                    datecreation = x.datecreation,
                    datedeveloppement = x.datedeveloppement,
                    dateenvoi = x.dateenvoi,
                    libelle = x.libelle,
                    natureproduit = x.natureproduit,
                    ph = x.ph,
                    viscosite = x.viscosite,
                    couleurlibelle = x.couleurlibelle,
                    odeurlibelle = x.odeurlibelle,
                    centrifugeuse = x.centrifugeuse,
                    etuve = x.etuve,
                    temperatureambiante = x.temperatureambiante,
                    observation = x.observation,
                    resultat1 = x.resultat1,
                    resultat2 = x.resultat2,
                    resultat3 = x.resultat3,
                    inciname = x.inciname
                });


            }
            catch (Exception)
            {

                return null;
            }
            return _Query;

        }
    }

    /// <summary>
    /// Flat row with no [Key] and no methods; nomenclatureessaiid is long here although
    /// fichetechniqueessai stores it as int.
    /// </summary>
    public class vfichetechniqueessaidet
    {
        public long fichetechniqueessaidetid { get; set; }
        public int fichetechniqueessaiid { get; set; }
        public long nomenclatureessaiid { get; set; }
        public long? nomenclatureessaidetid { get; set; }
        public string libelleproduit { get; set; }
        public decimal pourcentage { get; set; }
        public string libellefonction { get; set; }
        public string nomchimique { get; set; }
    }
}
