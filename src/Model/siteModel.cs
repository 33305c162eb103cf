/*
 * Describes a site with a required short name and label, contact and bank details, an order, and
 * flags for sales, purchases, stock and transfers. Four decimal quantities are NotMapped: they
 * live only in memory and are filled by whatever code computes them. Three exclusion values are
 * kept as text.
 */
namespace Galvalia.Model
{
    public class site
    {
        public int siteid { get; set; }
        /// <summary>
        /// siteabrege and libelle are both Required, so validation rejects a site that lacks
        /// either.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string siteabrege { get; set; }
        [System.ComponentModel.DataAnnotations.Required]
        public string libelle { get; set; }
        public string description { get; set; }
        public string adresse { get; set; }
        public string adresse2 { get; set; }
        public string tel { get; set; }
        public string fax { get; set; }
        public string tel2 { get; set; }
        public string matf { get; set; }
        public string email { get; set; }
        public string libellebanque { get; set; }
        public string rib { get; set; }
        public string libelle2 { get; set; }
        public string rc { get; set; }
        [System.ComponentModel.DefaultValue(0)]
        public int ordre { get; set; }
        [System.ComponentModel.DefaultValue(false)]
        public bool bloque { get; set; }
        [System.ComponentModel.DefaultValue(true)]
        public bool isvente { get; set; }
        [System.ComponentModel.DefaultValue(true)]
        public bool isachat { get; set; }
        [System.ComponentModel.DefaultValue(true)]
        public bool isstock { get; set; }
        [System.ComponentModel.DefaultValue(true)]
        public bool istransfert { get; set; }
        public bool isdefault { get; set; }
        public int modestockmin { get; set; }
        /// <summary>
        /// These four quantities have no column; they hold 0 on each new instance until code sets
        /// them, usually before display.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public decimal stockdisp { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public decimal qtetrans { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public decimal qtetrans2 { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public decimal qtevente { get; set; }
        public bool isstockweb { get; set; }
        /// <summary>
        /// The three exclusion values are plain strings, not numeric ids, and have no navigation
        /// beside them.
        /// </summary>
        public string collectexclus1id { get; set; }
        public string collectexclus2id { get; set; }
        public string collectexclus3id { get; set; }
    }

    /// <summary>
    /// Declared without an access modifier, so siteprix is internal to its assembly; it has no
    /// members.
    /// </summary>
    class siteprix
    {
    }

  
}
