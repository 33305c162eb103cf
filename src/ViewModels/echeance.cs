/*
 * Holds one row of twelve monthly decimal amounts with a total, two text fields, a priority, a
 * type id and a visibility flag, as plain settable properties with no behaviour.
 */
namespace Galvalia.ViewModels
{
    public class echeance
    {
        public int priorite { get; set; }
        public int typeid { get; set; }    

        public string libelle { get; set; }
        public string description { get; set; }                
        public decimal mois1 { get; set; }
        public decimal mois2 { get; set; }
        public decimal mois3 { get; set; }
        public decimal mois4 { get; set; }
        public decimal mois5 { get; set; }
        public decimal mois6 { get; set; }
        public decimal mois7 { get; set; }
        public decimal mois8 { get; set; }
        public decimal mois9 { get; set; }
        public decimal mois10 { get; set; }
        public decimal mois11 { get; set; }
        public decimal mois12 { get; set; }
        /// <summary>
        /// Set independently: nothing here keeps it equal to the sum of mois1 through mois12.
        /// </summary>
        public decimal total { get; set; }
        public bool isvisible { get; set; }
    }
}
