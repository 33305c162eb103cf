/*
 * Lookup entity for etatpcommande states. GetInfo projects all six columns, userlist included, and
 * returns them ordered by ascending priorite.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Galvalia.Model {

    public class etatpcommande {

        /// <summary>
        /// Ordering is applied to the projected priorite, so, for example, values 5, 2, 9 come back
        /// as 2, 5, 9, and ties have no fixed order.
        /// </summary>
        public static IQueryable<etatpcommande> GetInfo(IQueryable<etatpcommande> query) {
            return query.Select(x => new etatpcommande {
                etatpcommandeid = x.etatpcommandeid,
                libelle = x.libelle,
                description = x.description,
                userlist = x.userlist,
                priorite = x.priorite,
                couleurcode = x.couleurcode
            }).OrderBy(x => x.priorite);
        }

        public Int32 etatpcommandeid { get; set; }
        public String libelle { get; set; }
        public String description { get; set; }
        public String userlist { get; set; }
        public Int32 priorite { get; set; }
        public String couleurcode { get; set; }

    }
}
