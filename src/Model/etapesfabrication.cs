/*
 * Holds one step row of a fichesuiveuse, with consigne, reel, visa_operateur, observation, ordre
 * and pageimpression. GetInfo projects a step query onto new etapesfabrication objects, including
 * the parent fichesuiveuse.
 */
using Galvalia.Model;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Linq.Expressions;

namespace Galvalia.Model {

    public class etapesfabrication {

        public static IQueryable<etapesfabrication> GetInfo(IQueryable<etapesfabrication> query) {
            // Returns null rather than a query when composing the projection throws, so callers
            // should test for null before enumerating.
            try {
                return query.Select(x => new etapesfabrication {
                    etapesfabricationid = x.etapesfabricationid,
                    fichesuiveuseid = x.fichesuiveuseid,
                    fichesuiveuse = x.fichesuiveuse,
                    etapes = x.etapes,
                    consigne = x.consigne,
                    reel = x.reel,
                    visa_operateur = x.visa_operateur,
                    observation = x.observation,
                    ordre = x.ordre,
                    pageimpression = x.pageimpression,
                    typeid = x.typeid,
                    typelibelle = x.typelibelle
                });
            }
            catch (Exception) {
                return null;
            }
        }

        public Int32 etapesfabricationid { get; set; }
        public Int64 fichesuiveuseid { get; set; }
        /// <summary>
        /// Declared without virtual, so proxy-based lazy loading does not apply. It holds a value
        /// only when the query loads it or a projection copies it.
        /// </summary>
        public fichesuiveuse fichesuiveuse { get; set; }
        public String etapes { get; set; }
        public String consigne { get; set; }
        public String reel { get; set; }
        public String visa_operateur { get; set; }
        public String observation { get; set; }
        public Int32 ordre { get; set; }
        public Int32 typeid { get; set; }
        /// <summary>
        /// typelibelle is stored on the step itself, next to typeid, instead of being read through
        /// a navigation.
        /// </summary>
        public String typelibelle { get; set; }
        public Int32 pageimpression { get; set; }
    }
}
