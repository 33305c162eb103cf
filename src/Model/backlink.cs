/*
 * Holds one backlink row tied to a parent backgrlink through backgrlinkid. GetInfo projects a
 * query into new backlink objects, and Clone gives a shallow copy.
 */
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
namespace Galvalia.Model
{
    public class backlink : ICloneable
    {
        [Key]
        public int backlinkid { get; set; }

        public int backgrlinkid { get; set; }
        public virtual backgrlink backgrlink { get; set; }
        public String libelle { get; set; }
        public String caption { get; set; }
        public String description { get; set; }
       /// <summary>
       /// Left out of the table mapping, so it holds a value only when code sets it on the object.
       /// </summary>
       [NotMapped]
        public String captiongroupe { get; set; }
        public int niveauid { get; set; }
        public int ordre { get; set; }
        public Boolean isactif { get; set; }
        public static IQueryable<backlink> GetInfo(IQueryable<backlink> query)
        {
            try
            {
                // Only builds the projection, so errors raised when the caller enumerates it are
                // not caught here; a null return means building the projection threw.
                return query.Select(x => new backlink()
                {
                    backlinkid = x.backlinkid,
                    backgrlinkid = x.backgrlinkid,
                    libelle = x.libelle,
                    caption = x.caption,
                    description = x.description,
                    niveauid = x.niveauid,
                    ordre = x.ordre,
                    isactif = x.isactif,
                    captiongroupe = x.captiongroupe,
                }
          );
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// MemberwiseClone copies fields shallowly, so the copy shares the same backgrlink instance
        /// as the source.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
