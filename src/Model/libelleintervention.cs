/*
 * Holds an id, a label, a description and an integer priority, with no behaviour of its own.
 */
namespace Galvalia.Model
{
    public class libelleintervention
    {

        public int libelleinterventionid { get; set; }

        public string libelle { get; set; }

        public string description { get; set; }

       
        public int priorite { get; set; }


        


    }
}
