/*
 * Entity for a production sheet linked to a product and to a costing and one of its lines, with
 * two static query helpers. Getnumber finds the next sheet number for a year, filtered by site
 * when mydbinit.ismultisite is set. GetInfo projects a query into new instances that copy scalar
 * and navigation properties. The constructor reads shared static state from mydbinit to fill in
 * defaults.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
namespace Galvalia.Model
{
    public class ficheprodchiffrage
    {
        /// <summary>
        /// Takes the highest ficheprodnumero among rows whose ficheproddate falls in the given year
        /// and adds 1. With no such row it builds a starting number from the year's last two
        /// digits. Any exception yields 0.
        /// </summary>
        public static long Getnumber(IQueryable<ficheprodchiffrage> query, int year, int siteid = 0)
        {
            try
            {
                if (mydbinit.ismultisite)
                {
                    var currsiteid = siteid;
                    // A siteid of 0 means the current site from mydbinit.mysite.
                    if (currsiteid == 0) currsiteid = mydbinit.mysite.siteid;
                    // Tester si il ya aucune ligne exist alors on retourne =annee.site.0001
                    var r = query.Where(x => x.ficheproddate.Date.Year == year
                    && x.siteid == currsiteid
                    ).OrderByDescending(x => x.ficheprodnumero).FirstOrDefault();
                    // Example for year 2024, site 3: with no row the result is "24"+"3"+"0001" =
                    // 2430001; with a highest number of 2430007 it is 2430008.
                    if (r != null)
                        return r.ficheprodnumero + 1;
                    else
                        return Convert.ToInt64(year.ToString().Substring(2, 2) + currsiteid + "0001");


                }
                else
                {
                    // Tester si il ya aucune ligne exist alors on retourne =annee.0001
                    var r = query.Where(x => x.ficheproddate.Date.Year == year
                    )
                        .OrderByDescending(x => x.ficheprodnumero).FirstOrDefault();
                    // Without sites, 2024 starts at "24"+"0001" = 240001.
                    if (r != null)
                        return r.ficheprodnumero + 1;
                    else
                        return Convert.ToInt64(year.ToString().Substring(2, 2) + "0001");
                }
                   
                
            }
            catch (Exception)
            {
                return 0;
            }

        }
        /// <summary>
        /// Builds a Select expression only; the database query runs when the result is enumerated.
        /// The catch returns null.
        /// </summary>
        public static IQueryable<ficheprodchiffrage> GetInfo(IQueryable<ficheprodchiffrage> query)
        {
            try
            {
                return query.Select(x => new ficheprodchiffrage
                {
                    ficheprodchiffrageid = x.ficheprodchiffrageid,
                    ficheprodnumero = x.ficheprodnumero,
                    siteid = x.siteid,
                    site = x.site,
                    description = x.description,
                    employeeid = x.employeeid,
                    employee = x.employee,
                    produitid = x.produitid,
                    produit = x.produit,
                    qte=x.qte,
                    detchiffrageid = x.detchiffrageid,
                    detchiffrage = x.detchiffrage,
                    chiffrageid = x.chiffrageid,
                    chiffrage = x.chiffrage,
                    
                    etatficheprodid = x.etatficheprodid,
                    etatficheprod = x.etatficheprod,
                    ficheproddate = x.ficheproddate,
                    datecreation = x.datecreation,
                    datecloture = x.datecloture,
                    datelivraison = x.datelivraison
                });
            }
            catch (Exception)
            {

                return default;
            }
        }
        /// <summary>
        /// Defaults for a new sheet: both dates set to the current local time, state 1, and the
        /// employee taken from mydbinit.CurrentUser.
        /// </summary>
        public ficheprodchiffrage()
        {
            datecreation = DateTime.Now;
            ficheproddate = DateTime.Now;
            this.etatficheprodid = 1;
            this.employeeid = mydbinit.CurrentUser.employeeid;
        }
       


        [Key]
        public long ficheprodchiffrageid { get; set; }
        /// <summary>
        /// Numbering value from Getnumber, separate from the database key.
        /// </summary>
        public long ficheprodnumero { get; set; }
     

        public int siteid { get; set; }
        public virtual site site { get; set; }

        public string description { get; set; }
        /// <summary>
        /// Nullable, so a sheet may exist without an employee.
        /// </summary>
        public int? employeeid { get; set; }
        public virtual employee? employee { get; set; }
        public long produitid { get; set; }
        public virtual produit produit { get; set; }

        public long detchiffrageid { get; set; }
        public virtual detchiffrage detchiffrage { get; set; }

        public long chiffrageid { get; set; }
        public virtual chiffrage chiffrage { get; set; }

        /// <summary>
        /// Quantity for the sheet.
        /// </summary>
        public decimal qte { get; set; }
        public int etatficheprodid { get; set; }
        public virtual etatficheprod etatficheprod { get; set; }

        public DateTime ficheproddate { get; set; }
        public DateTime datecreation { get; set; }
        /// <summary>
        /// Null until the sheet is closed or delivered.
        /// </summary>
        public DateTime? datecloture { get; set; }
        public DateTime? datelivraison { get; set; }
      
       
    }
}
