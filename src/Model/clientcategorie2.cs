/*
 * clientcategorie2 lookup row with a numeric code. GetzoneInfo projects rows and builds the
 * unstored ZoneLibelle as the code, a space, then the libelle, e.g. code 5 and libelle Nord give 5
 * Nord.
 */
using System.Linq;

namespace Galvalia.Model
{
    public class clientcategorie2
    {
        public static IQueryable<clientcategorie2> GetzoneInfo(IQueryable<clientcategorie2> query)
        {
            return query.Select(x => new clientcategorie2
            {
                clientcategorie2id = x.clientcategorie2id,
                libelle = x.libelle,
                description = x.description,
                bloque = x.bloque,
                code = x.code,
                ZoneLibelle = x.code + " " +x.libelle
            });
        }
        public int clientcategorie2id { get; set; }
        [System.ComponentModel.DataAnnotations.Required] public string libelle { get; set; }
        public string description { get; set; }
        [System.ComponentModel.DefaultValue(false)] public bool bloque { get; set; }
        /// <summary>
        /// In client.GetclientInfo, clientzone reads this code and is 0 when a client has no
        /// clientcategorie2.
        /// </summary>
        public long code { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped] public string ZoneLibelle { get; set; }
    }
}
