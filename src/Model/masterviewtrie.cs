/*
 * Describes one sort entry of a masterview: a label, a tritype string, a position in ordree, and
 * its parent through masterviewid. GetInfo projects a query to copies of all six properties,
 * including the parent reference.
 */
using System;
using System.Linq;

namespace Galvalia.Model
{
    public class masterviewtrie
    {

        public static IQueryable<masterviewtrie> GetInfo(IQueryable<masterviewtrie> query)
        {
            try
            {

                return query.Select(x => new masterviewtrie
                {
                    masterviewtrieid = x.masterviewtrieid,
                    libelle = x.libelle,
                    tritype = x.tritype,
                    ordree = x.ordree,
                    masterviewid = x.masterviewid,
                    masterview = x.masterview


                });

            }
            catch (Exception)
            {
                // Only errors while composing the deferred Select land here; errors when it runs
                // reach the caller.
                return null;
            }


        }

        public int masterviewtrieid { get; set; }

        public string libelle { get; set; }

        public string tritype { get; set; }

        public int masterviewid { get; set; }
        public masterview masterview { get; set; }

      
        /// <summary>
        /// DefaultValue(0) assigns nothing; ordree is 0 on a new instance only because that is the
        /// int default.
        /// </summary>
        [System.ComponentModel.DefaultValue(0)]
        public int ordree { get; set; }






    }
}
