/*
 * Holds a category with a main label, an optional sub-label, a parent id and a web id. GetInfo
 * returns a query that also builds a combined display label.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Windows;

namespace Galvalia.Model
{
    public class categorieweb
    {
      
        [Key]
        public int categoriewebid { get; set; }
        [Required]
        public string libelle { get; set; }
        public string souslibelle { get; set; }
        public long parentid { get; set; }

        public long webid { get; set; }

        /// <summary>
        /// Has no column; only GetInfo fills it.
        /// </summary>
        [NotMapped]
        public string libelle2 { get; set; }


        /// <summary>
        /// libelle2 is libelle alone when souslibelle is null, and otherwise libelle, a space and
        /// souslibelle, so "Shoes" and "Men" give "Shoes Men". If building the query throws, the
        /// catch falls through and null is returned.
        /// </summary>
        public static IQueryable<categorieweb> GetInfo(IQueryable<categorieweb> query)
        {
            try
            {
                return query.Select(x => new categorieweb
                {
                    categoriewebid = x.categoriewebid,
                    libelle = x.libelle,
                    souslibelle = x.souslibelle,
                    parentid = x.parentid,
                    webid = x.webid,
                    libelle2 = ((x.souslibelle != null) ? (x.libelle + ' ' + x.souslibelle) : (x.libelle))
                }
                ) ;
            }
            catch (Exception ex)
            {
                
            }
            return null;


        }
    }
}
