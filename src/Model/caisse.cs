/*
 * Holds a record tied to an agency and, optionally, to a site, client, employee and station, with
 * a blocked flag and a counter. GetCaisseInfo returns a query that copies the mapped fields and
 * related objects, or null if building the query throws.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Windows;

namespace Galvalia.Model
{
    public class caisse
    {
        /// <summary>
        /// numero is not copied and the four NotMapped labels are not filled, so they keep their
        /// defaults in the projected objects. The query runs only when it is enumerated.
        /// </summary>
        public static IQueryable<caisse> GetCaisseInfo(IQueryable<caisse> query)
        {
            try
            {
                return query.Select(x => new caisse
                {
                    caisseid = x.caisseid,
                    libelle = x.libelle,
                    compteur = x.compteur,
                    facturation = x.facturation,
                    agencebid = x.agencebid,
                    agenceb = x.agenceb,
                    siteid = x.siteid,
                    site = x.site,
                    clientid = x.clientid,
                    client = x.client,
                    employeeid = x.employeeid,
                    employee = x.employee,
                    bloque = x.bloque,
                    machineid = x.machineid,
                    station = x.station

                });
            }
            catch (Exception ex)
            {
                return null;

            }
        }


        public int caisseid { get; set; }
        public int compteur { get; set; }    
        public string libelle { get; set; }
        public bool facturation { get; set; }
        public int numero { get; set; }
        public int agencebid { get; set; }

        /// <summary>
        /// siteid, clientid, employeeid and machineid are all nullable, so a row may have none of
        /// these links.
        /// </summary>
        public int? siteid { get; set; }

        public virtual site site { get; set; }

        public long? clientid { get; set; }

        public virtual client client { get; set; }

        public int? employeeid { get; set; }

        public virtual employee employee { get; set; }
        public agenceb agenceb { get; set; }

        public bool bloque { get; set; }

        public int? machineid { get; set; }

        public virtual station station { get; set; }





        /// <summary>
        /// These labels have no column, and nothing shown here sets them.
        /// </summary>
        [NotMapped]
        public string agenceblibelle { get; set; }
        [NotMapped]
        public string sitelibelle { get; set; }
        [NotMapped]
        public string clientname { get; set; }
        [NotMapped]
        public string stationlibelle { get; set; }
   
    }
}
