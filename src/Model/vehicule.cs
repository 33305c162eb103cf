/*
 * Holds a vehiculeid with a libelle and a matricule string, and no logic.
 */
namespace Galvalia.Model
{
    public class vehicule
    {
        public int vehiculeid { get; set; }
        public string libelle { get; set; }
        public string matricule { get; set; }
    }
}
