/*
 * Plain data record that tache points to through typetacheid; its libelle becomes the second line
 * of tache.libelleplanning.
 */
namespace Galvalia.Model
{
    public class typetache 
    {
        public int typetacheid { get; set; }
        public string libelle { get; set; }
        public string groupe { get; set; }
        public int ordre { get; set; }
        public string description { get; set; }
        public string couleur { get; set; }
    }
}
