/*
 * Holds a typechequecadeau record with two labels, a priority, a deduction rate and a bloque flag.
 * GetInfo projects a query into new instances that copy all six fields, and runs when the caller
 * enumerates the result.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class typechequecadeau
    {
        public typechequecadeau()
        {

        }

        public static IQueryable<typechequecadeau> GetInfo(IQueryable<typechequecadeau> query)
        {
            return query.Select(x => new typechequecadeau
            {
                typechequecadeauid = x.typechequecadeauid,
                libelle = x.libelle,
                libelle2 = x.libelle2,
                priorite= x.priorite,
                tauxdeduction= x.tauxdeduction,
                bloque = x.bloque,
            });

        }

        [Key]
        public int typechequecadeauid { get; set; }
        public string libelle { get; set; }
        public string libelle2 { get; set; }
        public int priorite { get; set; }
        public bool bloque { get; set; }
        /// <summary>
        /// Precision(18, 6) stores tauxdeduction in a column with 18 digits, six of them after the
        /// decimal point.
        /// </summary>
        [Precision(18, 6)]
        public decimal tauxdeduction { get; set; }
    }
}
