/*
 * Holds an id, a label and a description, with no behaviour.
 */
namespace Galvalia.Model
{
    public class modecommission
    {
        public int modecommissionid { get; set; }

        public string libelle { get; set; }

        public string description { get; set; }

     


    }
}
