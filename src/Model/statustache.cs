/*
 * Plain data record that tache points to through statustacheid, holding libelle, ordre,
 * description and couleur.
 */
namespace Galvalia.Model
{
    public class statustache 
    {
        public int statustacheid { get; set; }
        public string libelle { get; set; }
        public int ordre { get; set; }
        public string description { get; set; }
        public string couleur { get; set; }
    }
}
