/*
 * Describes one cretenue record tied to a creglement and a client, with its amounts, site, agency,
 * employee, user and status, plus NotMapped members that exist only in memory. The constructor
 * stamps each new instance from the shared mydbinit state, so mydbinit.mysite and
 * mydbinit.CurrentUser must be set before any instance is created. GetInfo returns a deferred
 * projection of a query into fresh instances.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Galvalia.Model
{
    public class cretenue
    {
        public cretenue()
        {
            // date and datecreation each read the clock separately, so they can differ by a few
            // ticks.
            this.date = DateTime.Now;
            this.datecreation = DateTime.Now;
            this.siteid = mydbinit.mysite.siteid;
            // Falls back to agency 1 when the current user has no agencebid.
            this.agencebid = mydbinit.CurrentUser.agencebid.HasValue ? mydbinit.CurrentUser.agencebid.Value : 1;
        }
        public long cretenueid { get; set; }
        public long creglementid { get; set; }
        public virtual creglement creglement { get; set; }
        public long clientid { get; set; }
        public virtual client client { get; set; }
        public int siteid { get; set; }
        public virtual site site { get; set; }
        public DateTime date { get; set; }
        public DateTime datecreation { get; set; }
        public decimal montantbrut { get; set; }
        public decimal tauxrs { get; set; }
        public decimal montant { get; set; }
        public int agencebid { get; set; }
        public virtual agenceb agenceb { get; set; }
        public string description { get; set; }
        public long multipleid { get; set; }

        public bool retenuevalide { get; set; }
        public int? employeeid { get; set; }
        public virtual employee employee { get; set; }
        public int? userid { get; set; }
        public virtual user user { get; set; }

       
        public int? statusreglementid { get; set; }

        public virtual statusreglement statusreglement { get; set; }
        /// <summary>
        /// NotMapped keeps Entity Framework from mapping these members to columns. The three
        /// decimal totals start at 0 and change only where code sets them.
        /// </summary>
        [NotMapped]
        public virtual string factureaffectes { get; set; }
        [NotMapped]
        public virtual ObservableCollection<detcretenue> Detcretenues { get; set; }
        [NotMapped]
        public decimal montantnet { get; set; } = 0;
        [NotMapped]
        public decimal totaltimbre { get; set; } = 0;
        [NotMapped]
        public decimal montantapayer { get; set; } = 0;

        /// <summary>
        /// Each projected instance runs the constructor, which reads mydbinit, but the initializer
        /// then overwrites date, datecreation, siteid and agencebid with the stored values.
        /// statusreglement, montantnet, totaltimbre and montantapayer are not copied, so they keep
        /// their null or zero defaults. The catch only covers building the query.
        /// </summary>
        public static IQueryable<cretenue> GetInfo(IQueryable<cretenue> query)
        {
            try
            {
                return query.Select(x => new cretenue()
                {
                    cretenueid = x.cretenueid,
                    creglementid = x.creglementid,
                    creglement = x.creglement,
                    clientid = x.clientid,
                    client = x.client,
                    siteid = x.siteid,
                    site = x.site,
                    montantbrut = x.montantbrut,
                    tauxrs = x.tauxrs,
                    montant = x.montant,
                    date = x.date,
                    agenceb = x.agenceb,
                    agencebid = x.agencebid,
                    datecreation = x.datecreation,


                    description = x.description,
                    multipleid = x.multipleid,

                    retenuevalide = x.retenuevalide,

                    employeeid = x.employeeid,
                    employee = x.employee,
                    userid = x.userid,
                    user = x.user,
                    factureaffectes = x.factureaffectes,
                    Detcretenues = x.Detcretenues,
                    statusreglementid = x.statusreglementid,
                }
                );

            }
            catch (Exception ex) { return null; }
        }
    }
}
