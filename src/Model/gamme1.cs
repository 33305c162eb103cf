/*
 * Defines a stored lookup entity with an integer key, a required label, an optional description, a
 * blocked flag and an ordering value.
 */
#nullable disable
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;


namespace Galvalia.Model;

public class gamme1
{

    [Key]
	public int gamme1id { get; set; }

	[Required]
	public string gamme1libelle { get; set; }
    public string description { get; set; }

    [DefaultValue(false)]
    public bool bloque { get; set; }

    public int ordre { get; set; }

}
