/*
 * Plain data holder with no logic: an integer machineid, a string libelle, nine decimal figures
 * such as prixmachine and tarifhorairecomplet, and a boolean cure; no figure here is derived from
 * another.
 */
namespace Galvalia.Model
{
    public class machine
    {
        public int machineid { get; set; }
        public string libelle { get; set; }
        public decimal prixmachine { get; set; }
        public decimal valeureresiduelle { get; set; }
        public decimal anneesamortissement { get; set; }
        public decimal heuresparan { get; set; }
        public decimal entretienparan { get; set; }
        public decimal puissancemoyennew { get; set; }
        public decimal tarifhorairebrut { get; set; }
        public decimal couthoraireelect { get; set; }
        public decimal tarifhorairecomplet { get; set; }
        public bool cure { get; set; }
    }
}
