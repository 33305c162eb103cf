/*
 * Holds a dated record with an amount, a payment mode, a status and one or two agencies, plus
 * helpers that compute the next yearly number and build display rows. The constructor sets fixed
 * default ids for mode, site, agency and status, which a caller overrides as needed. Getnumber
 * takes the highest number dated in the requested year and adds one. GetInfo returns a query that
 * copies the mapped fields and their related objects.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Galvalia.Model
{
    public class bordereau
    {
        /// <summary>
        /// Both dates start at the current local time. The four ids are fixed values here, not read
        /// from mydbinit as the other models in this folder do for the site.
        /// </summary>
        public bordereau()
        {
            date = System.DateTime.Now;
            datecreation = System.DateTime.Now;
            modereglementid = 2;
            siteid = 100;
            agencebid = 1;
            statusreglementid = 3;
        }
        [System.ComponentModel.DataAnnotations.Key]
        public System.Int64 bordereauid { get; set; }
        public long numero { get; set; }
        public string numeroimp { get; set; }
        public int siteid { get; set; }

        public virtual site site { get; set; }

        public string libelle { get; set; }
        public System.DateTime date { get; set; }
        public System.DateTime datecreation { get; set; }

        public System.Decimal montant { get; set; }
        public System.Decimal montantreel { get; set; }

        public int modereglementid { get; set; }

        public virtual modereglement modereglement { get; set; }


        public int agencebid { get; set; }

        public virtual agenceb agenceb { get; set; }

        

        

        public string description { get; set; }

        public string observation { get; set; }

        public int? agencesourceid { get; set; }

        public virtual agenceb agencesource { get; set; }

        public int? statusreglementid { get; set; }
        public virtual statusreglement statusreglement { get; set; }

        /// <summary>
        /// Numbering covers all sites because no site filter is applied, and projecting to numero
        /// and date first keeps the read narrow. Example: a highest of 230041 in 2023 gives 230042;
        /// no row in 2023 gives "23" + "0001" = 230001.
        /// </summary>
        public static System.Int64 Getnumber(IQueryable<bordereau> query, int year)
        {
            var bc = query.Select(x=> new bordereau
            {
                numero = x.numero,
                date = x.date
            }).Where(x=>x.date.Date.Year==year).OrderByDescending(x => x.numero).FirstOrDefault();

            if(bc!=null)
            {
                return bc.numero + 1;
            } else
            {
                return Convert.ToInt64(year.ToString().Substring(2, 2) + "0001");
            }
        }


        /// <summary>
        /// The projection is only built here and runs when enumerated, so the catch covers errors
        /// while building it, and callers must handle a null result. The site object is not copied
        /// into the results.
        /// </summary>
        public static IQueryable<bordereau> GetInfo(IQueryable<bordereau> query)
        {
            try
            {
                return query.Select(x => new bordereau
                {
                    bordereauid = x.bordereauid,
                    siteid = x.siteid,
                    libelle = x.libelle,
                    montant = x.montant,
                    montantreel = x.montantreel,
                    date = x.date,
                    modereglementid = x.modereglementid,
                    modereglement = x.modereglement,
                    agenceb = x.agenceb,
                    agencebid = x.agencebid,
                    datecreation = x.datecreation,
                    numero = x.numero,
                    observation = x.observation,
                description=x.description,
                    agencesourceid = x.agencesourceid,
                    agencesource = x.agencesource,
                    numeroimp=x.numeroimp,
                    statusreglement=x.statusreglement,
                    statusreglementid=x.statusreglementid

                });
            } catch(Exception ex)
            {
                return null;
            }
            
        
              
        }

    }
}
