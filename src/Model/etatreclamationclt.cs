/*
 * Lookup entity for etatreclamationclt states. GetInfo copies all six columns, including userlist
 * and couleurcode, and sorts them by ascending priorite.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Galvalia.Model {

    public class etatreclamationclt {

        /// <summary>
        /// Sorting happens after the projection, on the copied priorite, so equal priorities come
        /// back in no guaranteed order.
        /// </summary>
        public static IQueryable<etatreclamationclt> GetInfo(IQueryable<etatreclamationclt> query) {
            return query.Select(x => new etatreclamationclt {
                etatreclamationcltid = x.etatreclamationcltid,
                libelle = x.libelle,
                description = x.description,
                userlist = x.userlist,
                priorite = x.priorite,
                couleurcode = x.couleurcode
            }).OrderBy(x => x.priorite);
        }

        public Int32 etatreclamationcltid { get; set; }
        public String libelle { get; set; }
        public String description { get; set; }
        public String userlist { get; set; }
        public Int32 priorite { get; set; }
        public String couleurcode { get; set; }
    }
}
