/*
 * Represents a production plan with confirmed and validated flags, a planning date, a creation
 * date and two text fields. The constructor sets both dates to now, and GetplanningInfo projects a
 * query into new planningprod objects that carry all these values.
 */
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace Galvalia.Model
{
    public class planningprod
    {
        /// <summary>
        /// The dates use local time from DateTime.Now. The projection overwrites them with stored
        /// values, since the initializers run after the constructor.
        /// </summary>
        public planningprod()
        {
            this.planningproddate= DateTime.Now;
            this.datecreation = DateTime.Now;
        }

        public static IQueryable<planningprod> GetplanningInfo(IQueryable<planningprod> query)
        {
            IQueryable<planningprod> result_query = null;

            try
            {

                // A null query makes Select throw, and the catch returns null instead, so callers
                // must check the result for null.
                result_query = query
                    .Select(x => new planningprod
                    {
                        planningprodid = x.planningprodid,
                        confirme = x.confirme,
                        valide = x.valide,
                        planningproddate = x.planningproddate,
                        datecreation = x.datecreation,
                        description =x.description,
                        observation = x.observation


                    });


            }
            catch (Exception)
            {

                return null;
            }



            return result_query;
        }

        public long planningprodid { get; set; }

        public bool confirme { get; set; }
        public bool valide { get; set; }


        public DateTime planningproddate { get; set; }
        public DateTime datecreation { get; set; }

        public string description { get; set; }
        public string observation { get; set; }

    }
}
