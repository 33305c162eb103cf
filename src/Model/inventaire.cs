/*
 * Defines an inventaire record with a numbering helper and a projection helper. The constructor
 * stamps both dates with the current time, takes the site from mydbinit and marks the record as
 * partial. Getnumber and GetinventaireInfo work on queries the caller supplies.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Galvalia.Model
{
    public class inventaire
    {
        public inventaire()
        {
            dateouverture = DateTime.Now;
            datevalidation = DateTime.Now;
            siteid = mydbinit.mysite.siteid;
            ispartiel = true;
        }
        /// <summary>
        /// Unlike intervention.Getnumber, there is no try block and no site filter, so errors
        /// propagate and all sites share one sequence per year of dateouverture. With no row, the
        /// string joins the year, 100 and 00001, so 2024 gives 202410000001.
        /// </summary>
        public static long Getnumber(IQueryable<inventaire> query,int year)
        {
            inventaire sb = query.Select(x => new inventaire {inventairenumero=x.inventairenumero,dateouverture=x.dateouverture }).Where(x=>x.dateouverture.Date.Year==year).OrderByDescending(x => x.inventairenumero).FirstOrDefault();
            if (sb != null) return sb.inventairenumero + 1;
            else return Convert.ToInt64(year.ToString() + 100 + "00001");
        }
        /// <summary>
        /// Copies every column except typegroupe, groupeid and groupelibelle, which come back with
        /// their default values.
        /// </summary>
        public static IQueryable<inventaire> GetinventaireInfo(IQueryable<inventaire> query)
        {
            return query.Select(x => new inventaire()
            {
                inventaireid=x.inventaireid,
                siteid=x.siteid,
                site=x.site,
                inventairenumero=x.inventairenumero,
                dateouverture=x.dateouverture,
                numerointerne=x.numerointerne,
                validee=x.validee,
                datevalidation=x.datevalidation,
                totalqte=x.totalqte,
                description=x.description,
                fournisseur=x.fournisseur,
                fournisseurid=x.fournisseurid,
                ispartiel=x.ispartiel,
                emplacementid=x.emplacementid,
                emplacement=x.emplacement,
            });
        }

        public long inventaireid { get; set; }
        public int siteid { get; set; }
        public virtual site site { get; set; }
        public long inventairenumero { get; set; }
        public string numerointerne { get; set; }
        public long? fournisseurid { get; set; }
        public fournisseur fournisseur { get; set; }
        public bool validee { get; set; }
        public DateTime dateouverture { get; set; }
        public DateTime datevalidation { get; set; }
        public decimal totalqte { get; set; }
        public string description { get; set; }
        public string typegroupe { get; set; }
        public int groupeid { get; set; }
        public string groupelibelle { get; set; }
        /// <summary>
        /// The attribute is metadata only; the constructor is what sets true on new objects.
        /// </summary>
        [DefaultValue(true)] public bool ispartiel { get; set; }
        public int? emplacementid { get; set; }
        public virtual emplacement emplacement { get; set; }
    }
}
