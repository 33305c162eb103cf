/*
 * Stores an attachment with raw bytes in image and a location string in urlpiece. It links
 * optionally to a client or supplier, and to a document and a payment by id. GetInfo projects a
 * query of attachments into new objects with every property set.
 */
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace Galvalia.Model
{
    public class piecejointe
    {
        
        public static IQueryable<piecejointe> GetInfo(IQueryable<piecejointe> query)
        {

            IQueryable<piecejointe> result_query = null;

            try
            {
                
                // Every property is copied, image included, so each result carries the full byte
                // array. A null query makes Select throw, and the catch returns null in its place.
                result_query = query
                    .Select(x => new piecejointe
                    {
                        piecejointeid = x.piecejointeid,
                        clientid = x.clientid,
                        client = x.client,
                        fournisseurid = x.fournisseurid,
                        fournisseur = x.fournisseur,
                        libelle = x.libelle,
                        description = x.description,
                        typeid = x.typeid,
                        documentid = x.documentid,
                        reglementid = x.reglementid,
                        image = x.image,
                        urlpiece =x.urlpiece
                        
                    });
                   
            }
            catch (Exception)
            {

                return null;
            }



            return result_query;
        }

        public int piecejointeid { get; set; }

        public string libelle { get; set; }

        public string description { get; set; }


        public long? fournisseurid { get; set; }
        public virtual fournisseur fournisseur { get; set; }


        public long? clientid { get; set; }

        
        public virtual client client { get; set; }


        public int typeid { get; set; }


        public long documentid { get; set; }

        /// <summary>
        /// The client and supplier keys are nullable, but documentid and reglementid are not. An
        /// attachment with no document or payment therefore holds 0 in these.
        /// </summary>
        public long reglementid { get; set; }

        public byte[] image { get; set; }

        public string urlpiece { get; set; }





    }
}
