/*
 * A flat row for transfer requests. The related site, vehicle, driver and state appear as plain
 * strings instead of navigation objects, and the vehicle's matricule and the state's colour are
 * added. It has no logic and holds the values it is given.
 */
using System;

namespace Galvalia.Model
{
    public class demandetransfertsview
    {
        public long demandetransfertid { get; set; }
        public int siteid { get; set; }
        /// <summary>
        /// Here site, siterecepteur, vehicule and chauffeur are names, not entities. The matching
        /// ids are kept next to them.
        /// </summary>
        public string? site { get; set; }
        public int siterecepteurid { get; set; }
        public string? siterecepteur { get; set; }
        public long demandetransfertnumero { get; set; }
        public string? numerointerne { get; set; }
        public bool confirmer { get; set; }
        public DateTime datecreation { get; set; }
        public DateTime demandetransfertdate { get; set; }
        public decimal totalbrutht { get; set; }
        public decimal remise { get; set; }
        public decimal vremise { get; set; }
        public decimal totalnetht { get; set; }
        public decimal totaltva { get; set; }
        public decimal totalttc { get; set; }
        public decimal acompte { get; set; }
        public decimal netapayer { get; set; }
        public decimal totalqte { get; set; }
        public string? trajet { get; set; }
        public string? description { get; set; }
        public DateTime datedebut { get; set; }
        public DateTime datefin { get; set; }
        public int? vehiculeid { get; set; }
        public string? vehicule { get; set; }
        public string? matricule { get; set; }
        public int? chauffeurid { get; set; }
        public string? chauffeur { get; set; }
        public int etatdemandetransfertid { get; set; }
        /// <summary>
        /// The state's label and colour come from the state row, not from the request itself.
        /// </summary>
        public string? etatlibelle { get; set; }
        public string? etatcouleur { get; set; }
    }
}
