/*
 * Entity for a named, ordered, level-grouped item carrying an in-memory list of backlink entries.
 * A static projection rebuilds each row as a new instance, and Clone gives a shallow copy.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class backgrlink : ICloneable
    {
        /// <summary>
        /// Projects each row into a new instance, lsbacklink included. Any error while composing
        /// the query yields null.
        /// </summary>
        public static IQueryable<backgrlink> GetInfo(IQueryable<backgrlink> query)
        {
            try
            {
                return query.Select(x => new backgrlink // objet typé 
                {
                    backgrlinkid = x.backgrlinkid,
                    libelle = x.libelle,
                    caption = x.caption,
                    description = x.description,
                    niveauid = x.niveauid,
                    ordre = x.ordre,
                    isactif = x.isactif,
                    lsbacklink = x.lsbacklink,
                });
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// MemberwiseClone is shallow, so the copy and the original share the same lsbacklink
        /// collection; adding to one shows in the other.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public int backgrlinkid { get; set; }
        public string libelle { get; set; }
        public string caption { get; set; }
        public string description { get; set; }
        public int niveauid { get; set; }
        public int ordre { get; set; }
        public bool isactif { get; set; }
        /// <summary>
        /// Not stored in the database; it is filled in memory by the code that uses it.
        /// </summary>
        [NotMapped]
        public ObservableCollection<backlink> lsbacklink { get; set; }
    }
}
