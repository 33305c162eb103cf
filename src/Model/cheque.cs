/*
 * Cheque entity linked to a carnetcheque, an agenceb and a statuscheque, and to either a
 * freglement or a depense. GetInfo projects cheques into new instances. It fills the unstored
 * montant, echeance and benificiaire, and the description, from whichever of the two links is
 * present. When the freglement is present it supplies the amount, due date and description. When a
 * freglement has no raisonreglement, getfrscheque supplies the payee by looking up the supplier's
 * name.
 */
using System;
using System.Linq;

namespace Galvalia.Model
{
    public class cheque
    {

        /// <summary>
        /// Opens its own departmentContext and returns the nom of the fournisseur whose id matches
        /// the freglement's fournisseurid. A null argument, or any exception raised during the
        /// lookup or the read of nom, leaves the empty string.
        /// </summary>
        public static string getfrscheque(freglement ff)
        {
            string result = "";
            try
            {
                if (ff != null)
                {
                    departmentContext dp = new departmentContext();
                    var fr = dp.fournisseurs.Where(x => x.fournisseurid == ff.fournisseurid).FirstOrDefault();
                    if (ff != null)
                    {
                        result = fr.nom;
                    }

                }
            }
            catch (Exception e)
            {
            }

            return result;
        }

        
        public static string getdepensecheque(depense ff)
        {
            string result = "";
            try
            {
                if (ff != null)
                {
                    departmentContext dp = new departmentContext();
                    
                }

            }
            catch (Exception e)
            {
            }

            return result;
        }
       public static IQueryable<cheque> GetInfo(IQueryable<cheque> query)
        {
            // Select only builds a deferred query, so this catch covers building it, not the later
            // enumeration of the results.
            try
            {
                // The freglement wins for echeance, montant and description, but the depense wins
                // for benificiaire. Example: a depense with libelle Loyer and benificiaire
                // Bailleur gives Loyer Bailleur, while an empty benificiaire, or one equal to the
                // libelle, adds nothing.
                return query.Select(x => new cheque
                {
                    chequeid = x.chequeid,
                    numero = x.numero,
                    agencebid = x.agencebid,
                    agenceb = x.agenceb,
                    carnetchequeid = x.carnetchequeid,
                    carnetcheque = x.carnetcheque,
                    statuschequeid = x.statuschequeid,
                    statuscheque = x.statuscheque,
                    freglementid = x.freglementid,
                    freglement = x.freglement,
                    depenseid = x.depenseid,
                    depense = x.depense,
                    echeance = (x.freglement != null ? x.freglement.echeance : x.depense.echeance),
                    montant = (x.freglement != null ? x.freglement.montantnet : x.depense.montant),
                    benificiaire = (x.depense != null ? x.depense.libelle+(x.depense.benificiaire!=null && x.depense.benificiaire!="" && x.depense.benificiaire!=x.depense.libelle ? " "+x.depense.benificiaire:"") : (string.IsNullOrEmpty(x.freglement.raisonreglement) ? getfrscheque(x.freglement) : x.freglement.raisonreglement)),
                    description = (x.freglement != null ? x.freglement.description : x.description),
                });
            }
            catch (Exception e)
            {

                return null;
            }
        }

       




        public int chequeid { get; set; }
        [System.ComponentModel.DataAnnotations.Required] public string numero { get; set; }
        public int carnetchequeid { get; set; }
        public virtual carnetcheque carnetcheque { get; set; }
        public string description { get; set; }
        public virtual agenceb agenceb { get; set; }
        public int agencebid { get; set; }
        public virtual statuscheque statuscheque { get; set; }
        public int statuschequeid { get; set; }
        public long? freglementid { get; set; }
        public virtual freglement freglement { get; set; }
        public long? depenseid { get; set; }
        public virtual depense depense { get; set; }
        /// <summary>
        /// These three values are not stored in the database; GetInfo fills them from the linked
        /// freglement or depense.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped] public Decimal? montant { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped] public DateTime? echeance { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped] public string benificiaire { get; set; }
        
    }
}
