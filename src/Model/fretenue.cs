/*
 * Defines a stored record tied to one freglement and fournisseur that holds a gross amount, a rate
 * and a resulting amount. A GetInfo helper adds a full-copy projection to a caller's query. The
 * constructor fills dates, site and agency from mydbinit, so a current site and user must exist
 * before construction. Several members are NotMapped and live only in memory.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using DevExpress.Xpf.Editors;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Galvalia.ViewModels;
using System.Dynamic;

namespace Galvalia.Model
{
    public class fretenue
    {

        public fretenue()
        {
            date = DateTime.Now; 
            datecreation = DateTime.Now; 
            siteid = mydbinit.mysite.siteid;
            // agencebid falls back to 1 when the current user has no agency, because the property
            // is a non-nullable int.
            agencebid = mydbinit.CurrentUser.agencebid.HasValue ? mydbinit.CurrentUser.agencebid.Value : 1;
        }

        /// <summary>
        /// Copies the stored members and navigations, plus factureaffectes and Detfretenues.
        /// montantnet, totaltimbre and montantapayer are not set here and stay 0 unless a caller
        /// fills them. Execution is deferred to the caller, and null is returned only if building
        /// the projection throws.
        /// </summary>
        public static IQueryable<fretenue> GetInfo(IQueryable<fretenue> query)
        {
            try
            {
                return query.Select(x => new fretenue
                {
                    fretenueid = x.fretenueid,
                    freglementid = x.freglementid,  
                    freglement = x.freglement,
                    fournisseurid = x.fournisseurid,
                    fournisseur = x.fournisseur,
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
                    retenuevalide =x.retenuevalide,
                    employeeid = x.employeeid,
                    employee = x.employee,
                    userid = x.userid,
                    user = x.user,
                    factureaffectes = x.factureaffectes,
                    Detfretenues = x.Detfretenues,
                    statusreglementid = x.statusreglementid,
                    statusreglement = x.statusreglement,
                });

            }
            catch (Exception)
            {
                return null;
            }
        }


        public long fretenueid { get; set; }
        public long freglementid { get; set; }
        public virtual freglement freglement { get; set; }
        public long fournisseurid { get; set; }
        public virtual fournisseur fournisseur { get; set; }

        public int siteid { get; set; }
        public virtual site site { get; set; }

        public DateTime date { get; set; }
        public DateTime datecreation { get; set; }

        /// <summary>
        /// montantbrut, tauxrs and montant are stored independently; nothing shown derives montant
        /// from the other two.
        /// </summary>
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
        /// NotMapped members are not columns; they are set in memory by GetInfo's projection or by
        /// callers.
        /// </summary>
        [NotMapped]
        public virtual string factureaffectes { get; set; }

        [NotMapped]
        public virtual ObservableCollection<detfretenue> Detfretenues { get; set; }

        [NotMapped]
        public decimal montantnet { get; set; }

        [NotMapped]
        public decimal totaltimbre { get; set; }

        [NotMapped]
        public decimal montantapayer { get; set; }
    }
}
