/*
 * Holds an id, a label and a description, with no behaviour.
 */
namespace Galvalia.Model
{
    public class modelivraison
    {

        public int modelivraisonid { get; set; }

        public string libelle { get; set; }

        public string description { get; set; }
       



    }
}
