/*
 * Maps a location row linked to three lookup entities (rayonemplacement, niveauemplacement,
 * etageemplacement). Getinfo turns a location query into one that also carries each related
 * entity's libelle in flat, unmapped string fields. Callers compose Getinfo onto their own query,
 * and nothing runs until the result is enumerated.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;

namespace Galvalia.Model {

    public class emplacement {
        /// <summary>
        /// Copies every mapped column and navigation, and reads libelle through each of the three
        /// navigations into rayonlibelle, niveaulibelle and etagelibelle. If building the
        /// projection throws, the method returns null instead of a query, so callers need a null
        /// check.
        /// </summary>
        public static IQueryable<emplacement> Getinfo(IQueryable<emplacement> query) {
            try {
                return query.Select(x => new emplacement {
                    emplacementid = x.emplacementid,
                    code = x.code,
                    libelle = x.libelle,
                    numero = x.numero,
                    rayonemplacementid = x.rayonemplacementid,
                    rayonemplacement = x.rayonemplacement,
                    rayonlibelle = x.rayonemplacement.libelle,
                    niveauemplacement = x.niveauemplacement,
                    niveauemplacementid = x.niveauemplacementid,
                    etageemplacementid = x.etageemplacementid,
                    etageemplacement = x.etageemplacement,
                    niveaulibelle = x.niveauemplacement.libelle,
                    etagelibelle = x.etageemplacement.libelle,
                    description = x.description
                });
            }
            catch (Exception) {
                return null;
            }
        }

        public Int32 emplacementid { get; set; }
        public String code { get; set; }
        public String libelle { get; set; }
        public Int32 numero { get; set; }
        public String description { get; set; }
        public Int32 rayonemplacementid { get; set; }
        public virtual rayonemplacement rayonemplacement { get; set; }
        public Int32 niveauemplacementid { get; set; }
        public virtual niveauemplacement niveauemplacement { get; set; }
        public Int32 etageemplacementid { get; set; }
        public virtual etageemplacement etageemplacement { get; set; }

        /// <summary>
        /// Not stored in the database. Only Getinfo fills these three fields, so entities loaded
        /// any other way have them null.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public String rayonlibelle { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public String niveaulibelle { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public String etagelibelle { get; set; }
    }
}
