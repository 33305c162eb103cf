/*
 * Defines a sample record mapped to a database table, with optional links to a supplier and a
 * manufacturer. It also provides a helper that turns a query of samples into a query of newly
 * built sample objects carrying the same values. The constructor stamps all three dates with the
 * current local time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Transactions;

namespace Galvalia.Model
{
    public class echantillon
    {
        /// <summary>
        /// Each date comes from its own DateTime.Now call, so the three values can differ by a few
        /// ticks.
        /// </summary>
        public echantillon()
        {
            datecreation = DateTime.Now;
            datereception = DateTime.Now;
            dlc = DateTime.Now;
        }

        /// <summary>
        /// Adds a Select to the given query without running it, and nothing executes until the
        /// result is enumerated. Every property, including both navigation properties, is copied,
        /// so any property added to the class must also be added here or it comes back with its
        /// default. The dates the constructor sets are overwritten by the copied ones.
        /// </summary>
        public static System.Linq.IQueryable<echantillon> GetProduitInfo(IQueryable<echantillon> query)
                   => query.Select(x => new echantillon
                   {
                       echantillonid = x.echantillonid,
                       libelle = x.libelle,
                       reference = x.reference,
                       barcode = x.barcode,
                       lot = x.lot,
                       description = x.description,
                       qte = x.qte,
                       datecreation = x.datecreation,
                       datereception = x.datereception,
                       fournisseurid = x.fournisseurid,
                       fournisseur = x.fournisseur,
                       confirme = x.confirme,
                       prixht = x.prixht,
                       nomchimique = x.nomchimique,
                       physicochimique = x.physicochimique,
                       proprietecosmetique = x.proprietecosmetique,
                       userecommande = x.userecommande,
                       uselevel = x.uselevel,
                       usemethod = x.usemethod,
                       caracteristique = x.caracteristique,
                       compatibilite = x.compatibilite,
                       natureproduit = x.natureproduit,
                       casnumero = x.casnumero,
                       dlc = x.dlc,
                       fabriquantid = x.fabriquantid,
                       fabriquant = x.fabriquant,
                       fonction = x.fonction,
                       application = x.application,
                   }); 


        [Key]
        public long echantillonid { get; set; }

        public string? libelle { get; set; }

        public string? reference { get; set; }

        public string? barcode { get; set; }

        public string? lot { get; set; }

        public string? nomchimique { get; set; }
        public string? description { get; set; }
        public string? physicochimique { get; set; }
        public string? proprietecosmetique { get; set; }       
        public string? userecommande { get; set; }
        public string? uselevel { get; set; }
        public string? caracteristique { get; set; }
        public string? usemethod { get; set; }
        public string? fonction { get; set; }
        public string? application { get; set; }
        public string? compatibilite { get; set; }
        public string? natureproduit { get; set; }
        public string? casnumero { get; set; }
        public DateTime datecreation { get; set; }
        public DateTime datereception { get; set; }
        public DateTime dlc { get; set; }

        public decimal qte { get; set; }
        public decimal prixht { get; set; }

        /// <summary>
        /// The id is nullable, so a sample may have no supplier; the id and the navigation property
        /// below describe the same link.
        /// </summary>
        public long? fournisseurid { get; set; }
        public virtual fournisseur? fournisseur { get; set; }

        public int? fabriquantid { get; set; }
        public virtual fabriquant? fabriquant { get; set; }
        
        /// <summary>
        /// DefaultValue only records metadata and assigns nothing. The property starts false
        /// because that is the bool default.
        /// </summary>
        [System.ComponentModel.DefaultValue(false)]
        public bool confirme { get; set; }
    }
}
