/*
 * Describes a production phase by label, description and an integer priority, with no behavior of
 * its own.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class phaseproduction
    {
       

        public int phaseproductionid { get; set; }
        public string libelle { get; set; }

        public string description { get; set; }
        public int priorite { get; set; }

    }
}
