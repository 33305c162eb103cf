/*
 * Links a taxefamille to a taxe, with a label, a priority, a rate and flags for purchase and sale
 * use.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Galvalia.Model
{
    public class taxeconfig
    {
        public int taxeconfigid { get; set; }
        [Required]
        public string taxeconfiglibelle { get; set; }
        public int taxefamilleid { get; set; }
        public virtual taxefamille? taxefamille { get; set; }
        public int taxeid { get; set; }
        public virtual taxe? taxe { get; set; }
        [DefaultValue(0)]
        public int priorite { get; set; }
        /// <summary>
        /// The property initializers set isachat and isvente to true on new instances. The
        /// DefaultValue attribute alone would not set them.
        /// </summary>
        [DefaultValue(true)]
        public bool isachat { get; set; } = true;
        [DefaultValue(true)]
        public bool isvente { get; set; } = true;
        public decimal taux { get; set; }
    }
}
