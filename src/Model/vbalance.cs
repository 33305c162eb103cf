/*
 * Holds one flat row of a balance listing. It carries the tiers with its code and label, several
 * dates, year and month parts with labels, and status, payment mode, agency and site ids, each
 * beside a text label. It also holds a spread of amounts, including debit and credit. No method or
 * navigation property is declared, so every value arrives as a column.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class vbalance
    {

        public long id { get; set; }
        public long tiersid { get; set; }
        public string tierslibelle { get; set; }
        public string tierscode { get; set; }
        public DateTime date { get; set; }
        public DateTime datecreation { get; set; }
        public DateTime echeance { get; set; }
        public int anneemois { get; set; }
        public string moislibelle { get; set; }
        public string jourlibelle { get; set; }
        public string moisannelibelle { get; set; }
        public int annee { get; set; }
        public int mois { get; set; }
        public DateTime journee { get; set; }
        public int statusreglementid { get; set; }
        public string statuslibelle { get; set; }
        public int modereglementid { get; set; }
        public string modelibelle { get; set; }
        public int agencebid { get; set; }
        public string agencelibelle { get; set; }
        /// <summary>
        /// Several amount columns sit side by side; this class neither derives one from another nor
        /// checks that they agree.
        /// </summary>
        public decimal montant { get; set; }
        public decimal montantrs { get; set; }
        public decimal montantbrut { get; set; }
        public decimal debit { get; set; }
        public decimal credit { get; set; }
        public decimal montantreel { get; set; }
        public int typeid { get; set; }
        public int siteid { get; set; }
        public string raisonreglement { get; set; }
        public string agencereglement { get; set; }
        public string numero { get; set; }
        public string description { get; set; }
        public string observation { get; set; }
        public int typebalanceid { get; set; }
        public string typebalancelibelle { get; set; }
        /// <summary>
        /// This is the only nullable id here, so a row may carry no user; userlibelle sits beside
        /// it.
        /// </summary>
        public int? userid { get; set; }
        public string sitelibelle { get; set; }
        public string userlibelle { get; set; }

    }
}
