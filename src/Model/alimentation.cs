/*
 * Entity for a dated amount tied to a site, a payment mode, a status, an agenceb account and a
 * familledepense. The constructor fills defaults from the current site and user held in mydbinit.
 * The static projection normalises coef and computes the unmapped montantrecu for display.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class alimentation
    {
        /// <summary>
        /// Sets all three dates to the moment of creation and sets every foreign key to 1, except
        /// siteid and agencebid. mydbinit.mysite and mydbinit.CurrentUser must be non-null before
        /// an instance is built, or reading their members throws.
        /// </summary>
        public alimentation()
        {

            date = DateTime.Now;
            datecreation = DateTime.Now;
            echeance = DateTime.Now;
            modereglementid = 1;
            siteid = mydbinit.mysite.siteid;
            statusreglementid = 1;
            // Takes the user's agencebid when it has one: a user with 4 gives 4, and a user
            // without one falls back to 1.
            agencebid = mydbinit.CurrentUser.agencebid.HasValue ? (int)mydbinit.CurrentUser.agencebid : 1;
            familledepenseid = 1;
            // A coef of 1 makes montantrecu equal montant.
            this.coef = 1;
        }
	
	
        #region properties


        /// <summary>
        /// Copies the stored columns and the navigations it names; site is not among them, only
        /// siteid is. A coef of 0 is treated as 1 in both computed fields. For montant 200: coef 0
        /// gives coef 1 and montantrecu 200, and coef 1.5 gives montantrecu 300.
        /// </summary>
        public static IQueryable<alimentation> GetfichesuivedetInfo(IQueryable<alimentation> query)
        {
            try
            {
                return query.Select(x => new alimentation // objet typé 
                {
                    alimentationid = x.alimentationid,


                    familledepenseid = x.familledepenseid,
                    familledepense = x.familledepense,
                    siteid = x.siteid,

                    libelle = x.libelle,

                    montant = x.montant,
                    date = x.date,
                    echeance = x.echeance,

                    modereglementid = x.modereglementid,
                    modereglement = x.modereglement,
                    statusreglement = x.statusreglement,
                    statusreglementid = x.statusreglementid,

                    agenceb = x.agenceb,
                    agencebid = x.agencebid,

                    datecreation = x.datecreation,
                    numero = x.numero,
                    observation = x.observation,
                    description = x.description,

                    ismultiple = x.ismultiple,
                    benificiaire = x.benificiaire,
                    nbrmultiple = x.nbrmultiple,
                    multipleid = x.multipleid,
                    agencesourceid = x.agencesourceid,
                    agencesource = x.agencesource,
                    coef = x.coef == 0 ? 1 : x.coef,
                    montantrecu = x.coef == 0 ? x.montant : (x.montant * x.coef),
                });
            }
            catch (Exception ex)
            {
                // Any error while composing the query yields null, so callers must test the
                // result.
                return null;
            }
        }
        [Key]
        public long alimentationid { get; set; }

        public int siteid { get; set; }      // SiteId
        public virtual site site { get; set; }

        public string libelle { get; set; }
        public DateTime date { get; set; }
        public DateTime datecreation { get; set; }
        public DateTime echeance { get; set; }
        public decimal montant { get; set; }

        /// <summary>
        /// DefaultValue is only metadata and does not set the property; the constructor assigns 1.
        /// </summary>
        [DefaultValue(1)]
        public decimal coef { get; set; }

        public int modereglementid { get; set; }
        public virtual modereglement modereglement { get; set; }

        public int statusreglementid { get; set; }
        public virtual statusreglement statusreglement { get; set; }

        public int agencebid { get; set; }      // AgenceBId
        public virtual agenceb agenceb { get; set; }

        public int familledepenseid { get; set; }      // FamilleDepenseId
        public virtual familledepense familledepense { get; set; }

        public string numero { get; set; }
        public string description { get; set; }
        public string observation { get; set; }
        public string benificiaire { get; set; }
        public bool ismultiple { get; set; }
        /// <summary>
        /// nbrmultiple and multipleid start at 0 until a caller sets them.
        /// </summary>
        public int nbrmultiple { get; set; } = 0;
        public long multipleid { get; set; } = 0;
        /// <summary>
        /// Optional second link to agenceb, separate from agencebid, so the class holds two
        /// references to the same entity type.
        /// </summary>
        public int? agencesourceid { get; set; }      // AgenceBId
        public virtual agenceb agencesource { get; set; }
        /// <summary>
        /// Not stored in the database; it holds a value only when filled by GetfichesuivedetInfo or
        /// by the caller.
        /// </summary>
        [NotMapped]
        public virtual decimal montantrecu { get; set; }



        #endregion
    }
}
