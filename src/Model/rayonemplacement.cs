/*
 * Plain record with an int id, a label, a number and a description, and no links to other
 * entities.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace Galvalia.Model
{
    public class rayonemplacement
    {
        public int rayonemplacementid { get; set; }
        public string libelle { get; set; }
        public int numero { get; set; }
        public string description { get; set; }
    }
}
