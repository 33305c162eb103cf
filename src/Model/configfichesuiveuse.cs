/*
 * Stores one named parameter value with a type id and label, a print page number and an order.
 * GetInfo wraps a query in a projection copying all seven properties into new instances.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;


namespace Galvalia.Model
{
    public class configfichesuiveuse
    {

        /// <summary>
        /// Unlike the other GetInfo methods in this model, there is no try/catch here, so a null
        /// query makes Select throw ArgumentNullException to the caller.
        /// </summary>
        public static System.Linq.IQueryable<configfichesuiveuse> GetInfo(System.Linq.IQueryable<configfichesuiveuse> query)
        {
            

            return query.Select(x => new configfichesuiveuse()
            {
                configfichesuiveuseid=x.configfichesuiveuseid,
                paramname=x.paramname,
                paramvalue=x.paramvalue,
                typeid=x.typeid,
                typelibelle=x.typelibelle,
                pageimpression=x.pageimpression,
                ordre=x.ordre,
            });
        }

        public int configfichesuiveuseid { get; set; }

        public string paramname { get; set; }
        public string paramvalue { get; set; }

        public int typeid { get; set; }
        public string typelibelle { get; set; }

        public int pageimpression { get; set; }
        public int ordre { get; set; }


    }
}
