/*
 * Holds a label, a title, a table name and a visibility switch. GetInfo projects a query to id,
 * libelle, tablename and isvisible, leaving titre null.
 */
using System;
using System.Linq;

namespace Galvalia.Model
{
    public class masterviewclasse
    {

        public static IQueryable<masterviewclasse> GetInfo(IQueryable<masterviewclasse> query)
        {
            try
            {

                return query.Select(x => new masterviewclasse
                {
                    masterviewclasseid = x.masterviewclasseid,
                    libelle = x.libelle,
                    tablename = x.tablename,
                    isvisible = x.isvisible


                });

            }
            catch (Exception)
            {
                return null;
            }


        }

        public int masterviewclasseid { get; set; }
        public string libelle { get; set; }
        public string titre { get; set; }

        public string tablename { get; set; }

        /// <summary>
        /// The DefaultValue attribute assigns nothing and there is no constructor, so a new
        /// instance starts with isvisible false.
        /// </summary>
        [System.ComponentModel.DefaultValue(true)]
        public bool isvisible { get; set; }
    }
}
