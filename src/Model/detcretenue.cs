/*
 * Models a detail line of a cretenue that links one client to an optional cfacture, cavoir and
 * creglement, with montantbrut, tauxrs, montant, priorite and a settlement status. GetInfo turns a
 * query into new detcretenue objects that carry every scalar and navigation member, and the query
 * stays deferred until it is enumerated.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Model
{
    public class detcretenue
    {

        public detcretenue()
        {


        }
        public static IQueryable<detcretenue> GetInfo(IQueryable<detcretenue> query)
        {
            try
            {

                // Every property of the class is copied, navigation objects included, so the
                // projected rows match the source entity field for field.
                return query.Select(x => new detcretenue()
                {
                    detcretenueid = x.detcretenueid,
                    cretenueid = x.cretenueid,
                    cretenue = x.cretenue,
                    cfactureid = x.cfactureid,
                    cfacture = x.cfacture,
                    clientid = x.clientid,
                    client = x.client,
                    montantbrut = x.montantbrut,
                    tauxrs = x.tauxrs,
                    montant = x.montant,
                    priorite = x.priorite,
                    cavoirid = x.cavoirid,
                    cavoir = x.cavoir,
                    statusreglementid = x.statusreglementid,
                    statusreglement = x.statusreglement,
                    creglementid = x.creglementid,
                    creglement = x.creglement
                });

            }
            catch (Exception)
            {

                // A null query throws inside Select, and the exception becomes a null return that
                // callers must check.
                return null;
            }
        }



        public long detcretenueid { get; set; }

        public long cretenueid { get; set; }
        public virtual cretenue cretenue { get; set; }

        public long clientid { get; set; }
        public virtual client client { get; set; }

        /// <summary>
        /// The cfacture link is nullable, so a line can exist without one, and cavoirid and
        /// creglementid are optional in the same way.
        /// </summary>
        public Nullable<long> cfactureid { get; set; }

        public virtual cfacture cfacture { get; set; }

        public Nullable<long> cavoirid { get; set; }
        public virtual cavoir cavoir { get; set; }

        public decimal montantbrut { get; set; }

        public decimal tauxrs { get; set; }

        public decimal montant { get; set; }

        public Nullable<int> statusreglementid { get; set; }
        public virtual statusreglement statusreglement { get; set; }

        public Nullable<long> creglementid { get; set; }
        public virtual creglement creglement { get; set; }

        public int priorite { get; set; }

    }
}
