/*
 * Defines a region entity with an id, a description and its set of territories; the set is created
 * empty when the region is constructed.
 */
using System.Collections.Generic;

namespace Galvalia.Model
{
    public class region
    {
        public int regionid { get; set; }
        public string Regiondescription { get; set; }
    
        public virtual ICollection<territory> Territories { get; set; }

        /// <summary>
        /// Creates the HashSet here so Territories is not null on a new region and callers can add
        /// to it at once.
        /// </summary>
        public region()
        {
            this.Territories = new HashSet<territory>();
        }
    }
}
