/*
 * A row of a gamme1 list that ties a taille to a gamme1 id, with an order position and a
 * description; the static method projects a query into new instances that include the taille
 * navigation.
 */
using System.Linq;
using System.Linq.Expressions;
using System.Data;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class detgamme1
    {
        public static IQueryable<detgamme1> Getdetgamme1Info(IQueryable<detgamme1> query)
        {
            return query.Select(x =>
                new detgamme1
                {
                    detgamme1id = x.detgamme1id,
                    tailleid = x.tailleid,
                    taille = x.taille,
                    gamme1id = x.gamme1id,
                    ordree = x.ordree,
                    description = x.description,

                });
        }

        [Key]
        public int detgamme1id { get; set; }

        public int tailleid { get; set; }
        public virtual taille taille { get; set; }

        public int gamme1id { get; set; }

        /// <summary>
        /// DefaultValue is metadata only and does not assign the property; the zero comes from the
        /// int default.
        /// </summary>
        [DefaultValue(0)]
        public int ordree { get; set; }
        public string description { get; set; }
    }
}
