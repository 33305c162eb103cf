/*
 * Holds a typecommande record with a label, a description and a debutnumero string.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class typecommande
    {
        public int typecommandeid { get; set; }
        public string libelle { get; set; }
        public string description { get; set; }
        public string debutnumero { get; set; }
    }
}
