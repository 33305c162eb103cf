/*
 * A flat record keyed by produitid, siteid and modedocid, with its dates, product classification,
 * counterpart ids, prices, quantities and totals. Separate field groups hold the unsuffixed
 * totals, the *achat totals, the totalcout* pair and the *inout totals, so one row can carry any
 * of them side by side. No logic is attached.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class vdetventeachat
    {
        public long produitid { get; set; }
        public int siteid { get; set; }
        public int modedocid { get; set; }
        public DateTime datesaisie { get; set; } 
        public DateTime datedocument { get; set; }
        public int typeproduitid { get; set; }
        public int familleid { get; set; }
        public int sousfamilleid { get; set; }
        /// <summary>
        /// rayonid and saisonid are nullable while their libelle fields below are plain strings, so
        /// a null id can sit beside any label value.
        /// </summary>
        public int? rayonid {  get; set; }
        public int? saisonid { get; set; }
        /// <summary>
        /// fournisseurid is nullable, while frsid and cltid are plain longs that read 0 when unset;
        /// the class does not tie fournisseurid to frsid.
        /// </summary>
        public long? fournisseurid { get; set; }
        public long frsid { get; set; }
        public long cltid { get; set; }
        public decimal qte { get; set; }
        public decimal totalht { get; set; }
        public decimal totalhtnet { get; set; }
        public decimal totalttc { get; set; }
        public decimal totalttcnet { get; set; }
        public decimal qteachat { get; set; }
        public decimal totalhtachat { get; set; }
        public decimal totalhtnetachat { get; set; }
        public decimal totalttcachat { get; set; }
        public decimal totalttcnetachat { get; set; }
        public decimal totalcoutht { get; set; }
        public decimal totalcoutttc { get; set; }

        public string famillelibelle { get; set; }
        public string sousfamillelibelle { get; set; }
        public string rayonlibelle { get; set; }
        public string saisonlibelle { get; set; }
        public string sitelibelle { get; set; }
        public string fournisseurlibelle { get; set; }
        public decimal prixht { get; set; }
        public decimal prixttc { get; set; }
        public decimal remise { get; set; }
        public decimal tva { get; set; }
        public decimal dc { get; set; }
        public decimal fodec { get; set; }
        /// <summary>
        /// produit2id is nullable, so a line without one holds null rather than 0.
        /// </summary>
        public long? produit2id { get; set; }
        public long documentnumero { get; set; }
        public string piecenumero { get; set; }
        public string clientlibelle { get; set; }

        /// <summary>
        /// qteinout and the four *inout totals form their own group, kept apart from the unsuffixed
        /// and *achat groups above.
        /// </summary>
        public decimal qteinout { get; set; }

        public decimal totalhtinout { get; set; }
        public decimal totalhtnetinout { get; set; }
        public decimal totalttcinout { get; set; }
        public decimal totalttcnetinout { get; set; }

    }
}
