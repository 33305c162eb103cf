/*
 * Holds a devise with a required libelle, a sousunite and a partprecision. The constructor
 * defaults them to "Dinars", "Mellimes" and 3.
 */
using System.ComponentModel.DataAnnotations;

namespace Galvalia.Model;


public class devise {
    public devise() {
        libelle = "Dinars";
        sousunite = "Mellimes";
        partprecision = 3;
    }
    public int deviseid { get; set; }
    [Required]
    public string libelle { get; set; }
    public string sousunite { get; set; }
    public int partprecision { get; set; }
}
