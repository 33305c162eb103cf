/*
 * Document status record. Its static GetInfo projects a query into fresh statutdocument objects
 * sorted by priorite, copying all five properties.
 */
using System.Linq;


namespace Galvalia.Model
{
    public class statutdocument
    {
        public int statutdocumentid {get; set;}
		public string libelle {get; set;}
		public string description {get; set;}
		public int priorite {get; set;}
		public string couleurcode {get; set;}
        /// <summary>
        /// Returns a deferred query that runs only when enumerated. The ascending sort by priorite
        /// is applied after the copy, so the copied field supplies the order.
        /// </summary>
        public static IQueryable<statutdocument> GetInfo(IQueryable<statutdocument> query)
        {
            return query
                .Select(x => new statutdocument
                {
                    statutdocumentid = x.statutdocumentid,
                    libelle=x.libelle,
                    description = x.description,
                    priorite=x.priorite,
                    couleurcode=x.couleurcode

                }).OrderBy(x => x.priorite);
        }

    }
}
