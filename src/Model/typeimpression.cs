/*
 * Holds a typeimpression record with an id, a label and a description.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class typeimpression
    {
        public int typeimpressionid { get; set; }
        public string libelle { get; set; }
        public string description { get; set; }
    }
}
