/*
 * Lookup entity for etatbontransfert states. GetInfo projects the five columns and sorts them by
 * ascending priorite, so lower numbers come first, and rows with equal priorite have no guaranteed
 * order.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Galvalia.Model {
    public class etatbontransfert {

        public static IQueryable<etatbontransfert> GetInfo(IQueryable<etatbontransfert> query) {
            return query.Select(x => new etatbontransfert {
                etatbontransfertid = x.etatbontransfertid,
                libelle = x.libelle,
                description = x.description,
                priorite = x.priorite,
                couleurcode = x.couleurcode
            }).OrderBy(x => x.priorite);
        }

        public Int32 etatbontransfertid { get; set; }
        public String libelle { get; set; }
        public String description { get; set; }
        /// <summary>
        /// Sort key used by GetInfo. For example, priorities 3, 1, 2 are returned as 1, 2, 3.
        /// </summary>
        public Int32 priorite { get; set; }
        public String couleurcode { get; set; }

    }
}
