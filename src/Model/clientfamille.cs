/*
 * clientfamille lookup row with a key, a required libelle, a description and a bloque flag; new
 * clients default clientfamilleid to 100.
 */
namespace Galvalia.Model
{
    public class clientfamille
    {
        public int clientfamilleid { get; set; }
        [System.ComponentModel.DataAnnotations.Required] public string libelle { get; set; }
        public string description { get; set; }
        [System.ComponentModel.DefaultValue(false)] public bool bloque { get; set; }
    }
}
