/*
 * Entity with a static query helper that first filters rows by site and then projects them into
 * new typed instances. The filter reads static state in mydbinit, so that state must be set before
 * the query runs.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using DevExpress.Xpf.Grid;

namespace Galvalia.Model
{
    public class agenceb
    {
        public static IQueryable<agenceb> GetInfo(IQueryable<agenceb> query)
        {
            try
            {
                // Rows are limited only when both siteclientobligatoire and
                // CurrentUserdroit.docventebysite are true: then a row is kept if its siteid
                // equals the current site or is null. For current site 3, siteid 3 and null pass
                // and siteid 5 is dropped. Otherwise the condition is true for every row.
                return query.Where(x => (mydbinit.siteclientobligatoire && mydbinit.CurrentUserdroit.docventebysite) ? (x.siteid == mydbinit.mysite.siteid || x.siteid == null) : true).Select(x => new agenceb // objet typé 
                {
                    agencebid = x.agencebid,
                    libelle = x.libelle,
                    description = x.description,
                    rib = x.rib,
                    adresse = x.adresse,
                    soldedepart = x.soldedepart,
                    datedepart = x.datedepart,
                    bloque = x.bloque,
                    chequemodel = x.chequemodel,
                    siteid = x.siteid,
                    site = x.site,
                });
            }
            catch (Exception ex)
            {
                // Callers get null instead of a query and must check for it. Only errors raised
                // while composing the query reach this catch, because the query itself runs later.
                return null;
            }
        }

        public int agencebid { get; set; } // Key
        public string libelle { get; set; }
        public string description { get; set; }
        public string adresse { get; set; }
        public string rib { get; set; }
        public decimal soldedepart { get; set; }
        public DateTime datedepart { get; set; }
        public bool bloque { get; set; }
        public string chequemodel { get; set; }
        /// <summary>
        /// Nullable, and a null site passes the site filter in GetInfo.
        /// </summary>
        public int? siteid { get; set; }
        public virtual site site { get; set; }
    }
}
