/*
 * Describes a postecharge with a required short code and label, a reference, an integer priority
 * and a decimal capacity. It is tied to a centrecharge and a typepostecharge. GetInfo projects a
 * query into new postecharge objects.
 */
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class postecharge
    {

        public static IQueryable<postecharge> GetInfo(IQueryable<postecharge> query)
        {
            IQueryable<postecharge> result_query = null;

            try
            {

                // reference is not copied and stays null in the results. The other columns and
                // both references are carried over. A null query ends in the catch and returns
                // null.
                result_query = query
                    .Select(x => new postecharge
                    {
                        postechargeid = x.postechargeid,
                        abrege = x.abrege,
                        libelle = x.libelle,
                        description = x.description,
                        typepostechargeid =x.typepostechargeid,
                        typepostecharge = x.typepostecharge,
                        capacite = x.capacite,
                        
                        priorite = x.priorite,
                        centrechargeid = x.centrechargeid,
                        centrecharge = x.centrecharge
                    });


            }
            catch (Exception)
            {

                return null;
            }



            return result_query;
        }
        public int postechargeid { get; set; }
        /// <summary>
        /// Required makes data annotation validation reject a null, empty or whitespace-only
        /// abrege. libelle below carries the same rule.
        /// </summary>
        [Required]
        public string abrege { get; set; }

        [Required]
        public string libelle { get; set; }
        public string reference { get; set; }
        public string description { get; set; }
        public int priorite { get; set; }
        public decimal capacite { get; set; }

        /// <summary>
        /// centrechargeid is a non-nullable int, so every postecharge holds a centrecharge id, with
        /// 0 when none is set.
        /// </summary>
        public int centrechargeid { get; set; }

        public centrecharge centrecharge { get; set; }

        public int typepostechargeid { get; set; }

        public virtual typepostecharge typepostecharge { get; set; }



    }
}
