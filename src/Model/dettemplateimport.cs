/*
 * Describes one line of a templateimport: a sourcename paired with a ciblename, plus a caption, a
 * libelle and an integer priorite.
 */
using System.ComponentModel.DataAnnotations;

namespace Galvalia.Model;


public class dettemplateimport {

    public long dettemplateimportid { get; set; }

    public int templateimportid { get; set; }
    public virtual templateimport templateimport { get; set; }

    public string libelle { get; set; }

    public string ciblename { get; set; }

    public string caption { get; set; }

    public string sourcename { get; set; }

    public int priorite { get; set; }
}
