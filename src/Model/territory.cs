/*
 * Holds a territory with a string id, a description, a link to its region and the employees that
 * belong to it.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class territory
    {
        public territory()
        {
            // Starting employees as an empty HashSet lets callers add to it without a null check.
            employees = new HashSet<employee>();
        }

        public string TerritoryID { get; set; }
        public string Territorydescription { get; set; }
        public int regionid { get; set; }              
        public virtual region? Region { get; set; }

        public virtual System.Collections.Generic.ICollection<employee> employees
        {
            get; set;
        }
    }
}
