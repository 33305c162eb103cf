/*
 * Records a purchase proposal for a product at a site, with requested and validated quantities,
 * free descriptions and an optional link to a detficheprodchiffrage row. New instances are stamped
 * with the current time and site. GetProduitInfo projects a query into new instances with the
 * navigations attached.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Galvalia.Model
{
    public class propositionachat
    {
        /// <summary>
        /// date and datecreation both start at now; mydbinit.mysite must be set before
        /// construction.
        /// </summary>
        public propositionachat()
        {
            datecreation=DateTime.Now;
            date = DateTime.Now;
            siteid = mydbinit.mysite.siteid;
        }
        [Key]
        public long propositionachatid { get; set; }
        public long produitid { get; set; }
        public virtual produit produit { get; set; }
        public string description { get; set; }
        public string? description2 { get; set; }
        /// <summary>
        /// qtedemande and qtevalide are kept separately, so the validated quantity can differ from
        /// the requested one.
        /// </summary>
        public decimal qtedemande { get; set; }
        public decimal qtevalide { get; set; }
        public DateTime date { get; set; }
        public DateTime datecreation { get; set; }
        public int siteid { get; set; }
        public virtual site site { get; set; }
        public long? detficheprodchiffrageid { get; set; }
        public virtual detficheprodchiffrage detficheprodchiffrage { get; set; }

        /// <summary>
        /// These are not stored columns. The projection copies them from the source elements as
        /// they stand, rather than deriving them from related rows.
        /// </summary>
        [NotMapped]
        public string affairelibelle { get; set; }
        [NotMapped]
        public long chiffragenumero { get; set; }

        public static IQueryable<propositionachat> GetProduitInfo(IQueryable<propositionachat> query)
        {
            return query.Select(x => new propositionachat
            {
                propositionachatid = x.propositionachatid,
                produitid = x.produitid,
                produit = x.produit,
                description = x.description,
                description2 = x.description2,
                qtedemande = x.qtedemande,
                qtevalide = x.qtevalide,
                date = x.date,
                datecreation = x.datecreation,
                siteid = x.siteid,
                site = x.site,
                detficheprodchiffrageid = x.detficheprodchiffrageid,
                detficheprodchiffrage = x.detficheprodchiffrage,
                affairelibelle = x.affairelibelle,
                chiffragenumero = x.chiffragenumero
            });
        }
    }
}
