/*
 * Lookup entity for etatdemandetransfert states, built like etatbontransfert. GetInfo copies the
 * five columns and orders them by ascending priorite.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace Galvalia.Model {
    public class etatdemandetransfert {

        public static IQueryable<etatdemandetransfert> GetInfo(IQueryable<etatdemandetransfert> query) {
            return query.Select(x => new etatdemandetransfert {
                etatdemandetransfertid = x.etatdemandetransfertid,
                libelle = x.libelle,
                description = x.description,
                priorite = x.priorite,
                couleurcode = x.couleurcode
            }).OrderBy(x => x.priorite);
        }

        public Int32 etatdemandetransfertid { get; set; }
        public String libelle { get; set; }
        public String description { get; set; }
        /// <summary>
        /// Smaller values sort first in GetInfo, and ties come back in no guaranteed order.
        /// </summary>
        public Int32 priorite { get; set; }
        public String couleurcode { get; set; }

    }
}
