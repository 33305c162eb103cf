/*
 * Holds a note linked optionally to a client or a supplier, with a date and a creation date.
 * GetInfo projects a query of notes into new note objects that carry the chosen columns and
 * navigation references.
 */
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace Galvalia.Model
{
    public class note
    {
        /// <summary>
        /// Both dates start at the current local time. In GetInfo's projection they are overwritten
        /// with the stored values, because the object initializer runs after this constructor.
        /// </summary>
        public note()
        {
            this.datecreation = DateTime.Now;
            this.date = DateTime.Now;
        }


        public static IQueryable<note> GetInfo(IQueryable<note> query)
        {
            IQueryable<note> result_query = null;

            try
            {

                // Select only builds the query. documentid is not copied and stays 0. A null query
                // makes Select throw, and the catch turns that into a null result.
                result_query = query
                    .Select(x => new note
                    {
                        noteid = x.noteid,
                        clientid = x.clientid,
                        client = x.client,
                        fournisseurid = x.fournisseurid,
                        fournisseur = x.fournisseur,
                        libelle = x.libelle,
                        description = x.description,
                        typeid = x.typeid,
                        date = x.date,
                        datecreation = x.datecreation

                    });


            }
            catch (Exception)
            {

                return null;
            }



            return result_query;
        }

        public int noteid { get; set; }

        public DateTime date { get; set; }

        public DateTime datecreation { get; set; }

        public string libelle { get; set; }


        public string description { get; set; }


        public long? fournisseurid { get; set; }
        public virtual fournisseur fournisseur { get; set; }


        public long? clientid { get; set; }
        public virtual client client { get; set; }


        public int typeid { get; set; }
        public long documentid { get; set; }
    }
}
