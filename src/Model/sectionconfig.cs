/*
 * Holds a section id, its label and a visibility flag.
 */
namespace Galvalia.Model
{
   public class sectionconfig
    {
        public int sectionconfigid { get; set; }
        public string libelle { get; set; }
        public bool isvisible { get; set; }
    }
}
