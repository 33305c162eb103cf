/*
 * Holds one set of remise1, remise2 and commission values that belongs to a modecommission through
 * modecommissionid.
 */
using System.ComponentModel.DataAnnotations;

namespace Galvalia.Model;


public class detmodecommission {


    public long detmodecommissionid { get; set; }


    public int modecommissionid { get; set; }
    public virtual modecommission modecommission { get; set; }

    public decimal remise1 { get; set; }

    public decimal remise2 { get; set; }

    public decimal commission { get; set; }
}
