/*
 * Records a transformation of a quantity of one product into a quantity of another, with helpers
 * that compute the next yearly number and build display rows. New instances take their site and
 * user from the shared mydbinit state, so that state must be set before one is created. Getnumber
 * finds the highest number already used in a year and adds one. GetInfo returns a query that also
 * fills the unmapped label, code and reference fields from the two related products.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Galvalia.Model
{
    public class bontransformation
    {
        /// <summary>
        /// Stamps the creation time from the local clock. datetransformation is left at its default
        /// until the caller sets it.
        /// </summary>
        public bontransformation()
        {
            this.datecreation = System.DateTime.Now;
            this.siteid = mydbinit.mysite.siteid;
            this.userid = mydbinit.userid;
        }

        [System.ComponentModel.DataAnnotations.Key]
        public System.Int64 bontransformationid { get; set; }
        public System.Int64 transformationnumero { get; set; }

        public System.Int32 siteid { get; set; }
        public virtual site site { get; set; }  


        public System.Int32 userid { get; set; }
        public virtual user user { get; set; }


        public System.DateTime datetransformation { get; set; }
        public System.DateTime datecreation { get; set; }

        public System.Decimal qtesource { get; set; }
        public System.Decimal qtecible { get; set; }

        public System.Int64 produitsourceid { get; set; }
        public System.Int64 produitcibleid { get; set; }

        public virtual produit produitsource { get; set; }
        public virtual produit produitcible { get; set; }  

        /// <summary>
        /// The six NotMapped fields have no column. GetInfo fills them from produitsource and
        /// produitcible, and they stay null on instances loaded any other way.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string libellesource { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string codesource { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string referencesource { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string libellecible { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string codecible { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string referencecible { get; set; }
        public string description { get; set; }
        /// <summary>
        /// A siteid of 0 means the current site. With multisite on, numbering restarts for each
        /// site and year; otherwise it restarts only for each year. Example: year 2024, site 12 and
        /// no row yet give "24" + "12" + "0001" = 24120001; a single site gives 240001; an existing
        /// highest of 240007 gives 240008. The year must have at least four digits for Substring(2,
        /// 2).
        /// </summary>
        public static System.Int64 Getnumber(IQueryable<bontransformation> query, int year, int siteid = 0)
        {



            int currsiteid = siteid;
            if (currsiteid == 0)
            {
                currsiteid = mydbinit.mysite.siteid;

            }
            if (mydbinit.ismultisite)
            {
                // Ordering descending and taking the first row yields the largest number used that
                // year at this site, which is all the next number needs.
                var bc = query.Where(x => x.datetransformation.Date.Year == year && x.siteid == currsiteid).OrderByDescending(x => x.transformationnumero).FirstOrDefault();
                if (bc != null)
                {
                    return bc.transformationnumero + 1;
                }
                else
                {
                    return System.Convert.ToInt64(year.ToString().Substring(2, 2) + currsiteid + "0001");
                }
            }
            else
            {
                var bc = query.Where(x => x.datetransformation.Date.Year == year).OrderByDescending(x => x.transformationnumero).FirstOrDefault();
                if (bc != null)
                {
                    return bc.transformationnumero + 1;
                }
                else
                {
                    return System.Convert.ToInt64(year.ToString().Substring(2, 2) + "0001");
                }
            }
        }

        /// <summary>
        /// Builds but does not run the projection; the query executes only when it is enumerated,
        /// and each result carries both products with their label, code and reference copied into
        /// the flat fields.
        /// </summary>
        public static IQueryable<bontransformation> GetInfo(IQueryable<bontransformation> query)
        {
            return query.Select(  x => new bontransformation 
            {
                
                bontransformationid = x.bontransformationid,
                transformationnumero = x.transformationnumero,
                
                siteid = x.siteid,
                site = x.site,
                userid = x.userid,
                user = x.user,
                
                qtecible = x.qtecible,
                qtesource = x.qtesource,
                datecreation = x.datecreation,
                datetransformation = x.datetransformation,

                produitcible = x.produitcible,
                produitcibleid = x.produitcibleid,
                produitsource = x.produitsource,
                produitsourceid = x.produitsourceid,
                libellecible = x.produitcible.produitlibelle,
                libellesource = x.produitsource.produitlibelle,
                codecible = x.produitcible.produitcode,
                codesource = x.produitsource.produitcode,

                referencecible = x.produitcible.reference,
                referencesource = x.produitsource.reference,

                description=x.description




                
            });
        }

    }
}
