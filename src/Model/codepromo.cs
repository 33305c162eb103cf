/*
 * codepromo entity: an optional fournisseur, an optional date range, four remiseduau values, the
 * collect strings and inclus flags, plus the promoactif and promopublic switches. The constructor
 * stamps datecreation with the current time. GetInfo projects a query into new instances carrying
 * the stored fields and the fournisseur navigation.
 */
using System;
using System.Linq;

namespace Galvalia.Model
{
    public class codepromo
    {
        /// <summary>
        /// Only datecreation gets a default; promoactif, promopublic and every inclus flag start
        /// false.
        /// </summary>
        public codepromo()
        {
            datecreation = DateTime.Now;
        }


        /// <summary>
        /// dateedition is not copied by this projection. Select only builds a deferred query, so
        /// the catch covers its construction, not enumeration, and null comes back only if building
        /// it throws.
        /// </summary>
        public static IQueryable<codepromo> GetInfo(IQueryable<codepromo> query)
        {
            try
            {
                return query.Select(x => new codepromo
                {
                    codepromoid = x.codepromoid,
                    fournisseurid = x.fournisseurid,
                    fournisseur = x.fournisseur,
                    libelle = x.libelle,
                    description = x.description,
                    datedebut = x.datedebut,
                    datefin = x.datefin,
                    typeid = x.typeid,
                    datecreation = x.datecreation,
                    remiseduau = x.remiseduau,
                   remiseduau2 = x.remiseduau2,
                   remiseduau3 = x.remiseduau3,
                    remiseduau4 = x.remiseduau4,
                    promoactif = x.promoactif,
                    collectf = x.collectf,
                    collectgr = x.collectgr,
                    collectsf = x.collectsf,
                    collectsite = x.collectsite,
                    promopublic = x.promopublic,
                    inclusfamille = x.inclusfamille,
                    inclussousfamille = x.inclussousfamille,
                    inclusgroupe = x.inclusgroupe,
                    inclussite = x.inclussite
                });
            }
            catch (Exception e)
            {

                return null;
            }
        }

        public int codepromoid { get; set; }
        public DateTime datecreation { get; set; }
        public string libelle { get; set; }
        /// <summary>
        /// Both bounds may be null.
        /// </summary>
        public DateTime? datedebut { get; set; }
        public DateTime? datefin { get; set; }
        public DateTime? dateedition { get; set; }
        public string description { get; set; }
        /// <summary>
        /// Nullable, so a codepromo need not be tied to a fournisseur.
        /// </summary>
        public long? fournisseurid { get; set; }
        public virtual fournisseur fournisseur { get; set; }
        public int typeid { get; set; }
        public bool promopublic { get; set; }
        public string collectsite { get; set; }
        public string collectsf { get; set; }
        public string collectf { get; set; }
        public string collectgr { get; set; }
        public bool promoactif { get; set; }
        public decimal remiseduau { get; set; }
        public bool inclusfamille { get; set; }
        public bool inclussousfamille { get; set; }
        public bool inclusgroupe { get; set; }
        public bool inclussite { get; set; }
        public decimal remiseduau2 { get; set; }
        public decimal remiseduau3 { get; set; }
        public decimal remiseduau4 { get; set; }
    }
}
