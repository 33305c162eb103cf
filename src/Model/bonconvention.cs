/*
 * Stores one bonconvention with its amounts, holder details and validity dates, and GetInfo turns
 * a query of them into objects ready for display. The projection fills two values that are never
 * stored: the amount in words and the unsettled remainder. It also substitutes the id when no
 * barcode is set.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Model
{
    public class bonconvention
    {
        public bonconvention()
        {
            // Only datecreation is preset; datevalidite and dateconsommation stay at
            // DateTime.MinValue until set.
            datecreation = DateTime.Now;
        }
        public static IQueryable<bonconvention> GetInfo(IQueryable<bonconvention> query)
        {
            try
            {
                // The catch covers building the query, not enumerating it; a null return means the
                // projection could not be built.
                return query.Select(x => new bonconvention()
                {
                    bonconventionid = x.bonconventionid,
                    bonconventionnumero = x.bonconventionnumero,
                    marchenumero = x.marchenumero,
                    clientid = x.clientid,
                    client = x.client,
                    siteid = x.siteid,
                    site = x.site,
                    montant = x.montant,
                    montantconsomme = x.montantconsomme,
                    reste = x.reste,
                    nomprenom = x.nomprenom,
                    tel = x.tel,
                    cin = x.cin,
                    datecreation = x.datecreation,
                    dateconsommation = x.dateconsommation,
                    datevalidite = x.datevalidite,
                    barcode = x.barcode != null ? x.barcode : (x.bonconventionid.ToString()),
                    montantlettre = ConvertisseurNombreEnLettre.NumberConverted(Decimal.Parse(x.montant.ToString("0.000"))),
                    remise = x.remise,
                    montantecart = x.montantecart,
                    modeconventionid = x.modeconventionid,
                    libellegratuite = x.libellegratuite,
                    libelle = x.libelle,
                    restenonsolde = x.montant - x.montantconsomme,
                }
          );
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        [Key]
        public long bonconventionid { get; set; }
        public long bonconventionnumero { get; set; }
        public int marchenumero { get; set; }
        /// <summary>
        /// GetInfo reports bonconventionid as text when this is null, so a row with id 42 and no
        /// barcode shows 42.
        /// </summary>
        public string barcode { get; set; }
        public long clientid { get; set; }
        public virtual client client { get; set; }
        public int? siteid { get; set; }
        public virtual site site { get; set; }
        /// <summary>
        /// Precision(18, 6) gives the money columns six decimal places and up to twelve digits
        /// before the point.
        /// </summary>
        [Precision(18, 6)]
        public decimal montant { get; set; }
        public string nomprenom { get; set; }
        public string tel { get; set; }
        public string cin { get; set; }
        [Precision(18, 6)]
        public decimal montantconsomme { get; set; }
        [Precision(18, 6)]
        public decimal reste { get; set; }
        [Precision(18, 6)]
        public decimal montantecart { get; set; }
        public DateTime datevalidite { get; set; }
        public DateTime datecreation { get; set; }
        public DateTime dateconsommation { get; set; }
        [NotMapped]
        public string montantlettre { get; set; }
        [NotMapped]
        public decimal restenonsolde { get; set; }
        [Precision(18, 6)]
        public decimal remise { get; set; }
        public int modeconventionid { get; set; }
        public string libellegratuite { get; set; }
        public string libelle { get; set; }
    }
}
