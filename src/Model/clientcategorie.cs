/*
 * clientcategorie lookup row: integer key, required libelle, optional description and a bloque
 * flag defaulting to false.
 */
namespace Galvalia.Model
{
    public class clientcategorie
    {
        public int clientcategorieid { get; set; }
        [System.ComponentModel.DataAnnotations.Required] public string libelle { get; set; }
        public string description { get; set; }
        [System.ComponentModel.DefaultValue(false)] public bool bloque { get; set; }
    }
}
