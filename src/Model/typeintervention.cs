/*
 * Holds a typeintervention record with a label, a description and an integer priority.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class typeintervention
    {
        public int typeinterventionid { get; set; }
        public string libelle { get; set; }
        public string description { get; set; }
        public int priorite { get; set; }
    }
}
