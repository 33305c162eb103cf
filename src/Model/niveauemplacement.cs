/*
 * Plain data record with an id, label, number and description, and no behavior.
 */
namespace Galvalia.Model
{
    public class niveauemplacement
    {
        public int niveauemplacementid { get; set; }
        public string libelle { get; set; }
        public int numero { get; set; }
        public string description { get; set; }
    }
}
